using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using UnityEngine;

using library.data;
using library.render;

namespace library.io {
public class CommHandler {

	private const int HASH_LENGTH = 40;
	private const String SALT = "YOUR_SALT_HERE";

	protected String connectUrl; // where to connect to
	protected ConnectorFactory factory; // how to connect
	protected IConnector connector; // what controls the connecting
    protected String sid; // who am I
	protected Exception errorObj; // something happened
	protected Dictionary<string,object> responseObj; // what did the server return

	public CommHandler() {
		factory = ConnectorFactory.getInstance();
	}

	/**
	* @method encode
	* @description Takes the Map object and converts it to a byte array.
	* @param [param : Dictionary] Dictionary object with payload parameters.
	* @return [ byte[] ] The encoded data.
	**/
	protected virtual byte[] encode(Dictionary<string,object> param) {
		try {
			// encode with json
			JsonSerialiser t = new JsonSerialiser();
			return t.serialiseToBytes(param);
		} catch ( Exception e ) { errorObj = e; }
		return null;
	}

	/**
	* @method  decode
	* @description Takes the received data from the connector and decodes it into a dictionary.
	* @param [data : byte[]] Data to be decoded
	* @return [ Dictionary ] Object containing decoded data
	**/
	protected virtual Dictionary<string,object> decode(byte[] data) {
		try {
			if(data == null) throw new ArgumentNullException("data is null");
			if(data.Length == 0) throw new Exception("data length is zero");

			Dictionary<string, object> paramDict = null;

			string jsonStr = Encoding.UTF8.GetString(data);
			// try and decode will be null if error occurs and then we can checkResult
			try {
				JsonSerialiser t = new JsonSerialiser();
				paramDict = t.deserialise(jsonStr);
			} catch ( Exception e ) {
				Debug.Log(e.ToString());
			}
			// paramDict != null - means we had a chance to read and the CheckResult will expose errors
			if( paramDict != null ) {
				checkResult(paramDict);
				paramDict = null;
			}

			// Fuck it - deserialise and check and get over the fucked up json decoding
			string hashChecker = jsonStr.Substring(jsonStr.Length - HASH_LENGTH );
			jsonStr = jsonStr.Substring(0, jsonStr.Length - HASH_LENGTH );
			string hashCheck = computeHash(jsonStr + sid + SALT);

            JsonSerialiser n = new JsonSerialiser();
            paramDict = n.deserialise(jsonStr);

			if( hashChecker != hashCheck ) {
				Debug.Log("HASH: " + hashChecker + ", ToChecK: " + hashCheck + ", Result: " + paramDict);
				throw new Exception("Parser Error");
			}

			checkResult(paramDict);

			return paramDict;
		} catch( Exception e ) { errorObj = e; }
		return null;
	}

	/**
	* @method checkResult
	* @description Checks the "err" key of returned data to see if an error occured at the server. Sets the errorObj accordingly.
	* @param [result : Dictionary] Returned data.
	*/
	private void checkResult(Dictionary<string,object> result) {
		if ( result.ContainsKey("err") ) {
            int err = int.Parse(result["err"].ToString());
			if ( err != 0 ) {
				String errMessage = "Unknown Error";
				if ( result.ContainsKey("message") ) {
					errMessage = (string)result["message"];
				}
				Exception e = new Exception(errMessage);
				throw e;
			}
		}
		// #* we need to check for nested response data
		if( result.ContainsKey("message")) {
			  object mess = result["message"];
			  if( mess is Dictionary<string,object>) {
			     Dictionary<string,object> nestedResult = (Dictionary<string,object>) mess ;
				 checkResult(nestedResult);
			  }
		}
	}

    /**
    * @method computeHash
    * @description computes a SHA-1 hash of the contents passed in and returns as a string.
    * @param [contents : String] contents to compute hash.
    * @return [ String ] holding hash string.
    */
    private String computeHash(String contents) {
        Byte[] byteData = Encoding.UTF8.GetBytes(contents);
        return computeHash(byteData);
    }

    /**
    * @method computeHash
    * @description computes a SHA-1 hash of the contents passed in and returns as a String.
    * @param [contents : Byte[]] contents to compute hash.
    * @return [ String ] holding hash string.
    */
    private String computeHash(byte[] contents) {
        using SHA1 hashengine = new SHA1CryptoServiceProvider();
        byte[] hash = hashengine.ComputeHash(contents);
        string hexStr = TextUtils.byteArrayToHexString(hash);
        return hexStr.ToLower();
    }


    /**
    * @method send
    * @description Starts a connector to begin processing.
    */
    protected void send( Dictionary<string, object> param ) {
		try {
			if ( getError() != null ) {
				throw new InvalidOperationException("sending in error state");
			}
			if ( working() ) {
				throw new InvalidOperationException("still working");
			}
			responseObj = null;

			byte[] encoded = encode(param);

            String hashStr = computeHash(encoded);

			string strHVal = Encoding.UTF8.GetString(encoded,0,encoded.Length);
			string experimentalHash = strHVal + sid + SALT;
			string ehval = computeHash(experimentalHash);

			connector = factory.createConnector(connectUrl);
            connector.setMetaData("hval",hashStr);
			connector.setMetaData("ehval",ehval);
			connector.setRequest(encoded);

			connector.send();
		} catch ( Exception e ) {
			errorObj = e;
		}
	}

	/**
	* @method getResponse
	* @description Returns the decoded response from the server, or null if none has been received yet.
	* @return [Dictionary ] Containing server response.
	*/
	public Dictionary<string,object> getResponse() {
		try {
			if ( responseObj == null && connector != null ) {
				byte[] respData = connector.readResponse();
				responseObj = decode(respData);
			}
			return responseObj;
		} catch ( Exception e ) { errorObj = e; }
		return null;
	}

	/**
	* @method working
	* @description Checks if connector is still waiting for server response.
	* @return [bool ] true if still waiting for server response, false if response already returned of there was an error connecting.
	*/
	public bool working() {
		return connector != null && connector.status() == CommState.STATUS_WORKING && getError() == null;
	}

	/**
	* @method clearError
	* @description Clears all error messages
	*/
	public void clearError() {
		if (connector != null && connector.errorObject() != null ) {
			connector.clearErrorObj();
		}
		errorObj = null;
	}

	/**
	* @method getError
	* @description Get last error that occurred.
	* @return [Exception ] Exception if error was thrown or null
	*/
	public Exception getError() {
		if (connector != null && connector.errorObject() != null ) {
			return connector.errorObject();
		}
		return errorObj;
	}

	/**
	* @method getRetriesLeft
	* @description Gets the number of retries left for the helper.
	* @return int holding number of retries left.
	*/
	public int getRetriesLeft() {
		if( connector != null ) {
			return connector.getRetries();
		}
		return 0;
	}

}
}
