/*
 * Sends one request body as an HTTP POST through Unity's WWW and polls for the reply, retrying
 * failed calls after a growing random delay. When send builds the call, metadata set by key is
 * appended to the URL as a query string. Nothing runs on its own: each status() call first runs
 * checkWWW. That call counts down any retry delay, resends when the delay runs out, and moves a
 * finished download into recievedData. In status() an error outranks a ready response, and it
 * stays set until clearErrorObj.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

namespace library.io {
public class HttpConnector : IConnector {

	protected const int MAX_RETRIES = 8;
	protected const float MIN_RETRY_DELAY = 0.25f;
	protected const float MAX_RETRY_DELAY = 15f;

	private String url;
	private Byte[] recievedData;
	private Byte[] sendData;
	private Dictionary<String,String> meta;
	private Exception errorObj;
	private WWW www;
	private bool closed;
	private bool commsStarted;
	/// <summary>
	/// Falls by one per failed call or offline poll; getRetries reports it.
	/// </summary>
	private int retries = MAX_RETRIES;
	/// <summary>
	/// Seconds left before a retry resend, reduced by frame time in checkWWW.
	/// </summary>
	float delayTimer;

	public HttpConnector(String url) {
		this.url = url;
		meta = new Dictionary<String,String>();
	}


	public void setRequest(Byte[] data) {
		// Clearing the old reply stops status() from reporting a previous response as ready for
		// this request.
		recievedData = null;
		sendData = data;
	}

	private String buildUrl() {
		String result = url;
		var i = 0;
		// Pairs go in dictionary enumeration order and unescaped, e.g. url u with hval=ab and
		// ehval=cd gives u?hval=ab&ehval=cd.
		foreach (var item in meta) {
			if (i == 0) {
				result = result + "?";
			} else {
				result = result + "&";
			}
			result = result + item.Key;
			result = result + "=";
			result = result + item.Value;
			i++;
		}
		return result;
	}

	public void send() {
		Debug.Log ("sending build call");
		String myUrl = buildUrl();
		Debug.Log ("connecting to url " + myUrl);
		Debug.Log ("sent " + Encoding.UTF8.GetString(sendData,0,sendData.Length));
		Dictionary<string,string> headers = new Dictionary<string, string>();
		www = new WWW(myUrl,sendData,headers);
		Debug.Log ("www call started");
		commsStarted = true;
	}

	public Byte[] readResponse() {
		return recievedData;
	}

	public void close() {
		closed = true;
		if( www != null ) www.Dispose();
	}

	private void operateRetries() {
		retries--;
		// Once retries reaches zero no delay is set, so checkWWW never resends again.
		if ( retries > 0 ) {
			int attempt = MAX_RETRIES - retries;
			delayTimer = getRetryDelaySeconds( MIN_RETRY_DELAY, MAX_RETRY_DELAY, attempt);
		}
	}

	private void checkWWW() {
		if( delayTimer > 0f ) {
			delayTimer -= Time.deltaTime;
			// Only the step that crosses below zero resends, so each delay triggers one send.
			if( delayTimer < 0f ) {
				send();
			}
		}
		if( www == null) {
			//check for no connection
			if( !library.data.SystemParameters.isOnline() && delayTimer <= 0f ) operateRetries();
			return;
		}
		if(!commsStarted ) return;
		if(!www.isDone) return;
		// On failure the error is recorded and a retry delay starts; errorObj stays set even after
		// the resend.
		if( !string.IsNullOrEmpty(www.error) ) {
			Debug.LogWarning("www response error "+ www.error);
			errorObj = new Exception( www.error );
			www.Dispose();
			www = null;
			commsStarted = false;
			operateRetries();
		}
		// The www != null test is needed because the error branch above has already disposed and
		// cleared it.
		if( www != null && recievedData == null && www.isDone ) {
			recievedData = www.bytes;
			Debug.Log("loaded response data " + www.bytes.Length + "[" + Encoding.UTF8.GetString(www.bytes,0,www.bytes.Length) + "]");
			www.Dispose();
			www = null;
			commsStarted = false;
		}
	}

    /**
    * @method getRetryDelaySeconds
    * @description Basic ramp algorythm so returns val not "lerp" Exponential w/ Jitter
    * @param [min : float] lowest value required
    * @param [max : float] higest value required
    * @param [attempt : int] retry attempt used as the exponent
    */
    private static float getRetryDelaySeconds( float min, float max, int attempt) {
        // do exponential retry and jitter - AWS Blog
        float exponential = (float) Math.Min( max, min * Math.Pow(2, attempt) );
        // Result lies between half and all of the capped value: attempt 1 gives 0.5, so 0.25 to
        // 0.5 seconds; attempt 6 gives 16, capped to 15, so 7.5 to 15 seconds.
        float delta = ( exponential / 2f ) + UnityEngine.Random.Range( 0f, exponential / 2f );
        return delta;
    }

	public CommState status() {
		if ( closed ) {
			return CommState.STATUS_CLOSED;
		}
		// Polling status() is what advances delays and downloads, and delays shrink by
		// Time.deltaTime per call, so it must be polled every frame.
		checkWWW();
		if ( errorObj != null ) {
			return CommState.STATUS_ERROR;
		}
		if ( recievedData != null ) {
			return CommState.STATUS_RESPONSE_READY;
		}
		if( www != null ) {
			return CommState.STATUS_WORKING;
		}
		return CommState.STATUS_READY;
	}

	public Exception errorObject() {
		return errorObj;
	}

	public void clearErrorObj() {
		errorObj = null;
	}

	public int getRetries() {
		return retries;
	}

	public void setMetaData(String key, String val) {
		meta[key] = val;
	}

	public String getMetaData(String key) {
		if ( meta.ContainsKey(key) ) {
			return meta[key];
		}
		return null;
	}
}
}
