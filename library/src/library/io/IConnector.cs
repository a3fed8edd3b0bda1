using System;

namespace library.io {
/// <summary>
/// How CommHandler talks to a server: metadata and body are set, send starts the call, status is
/// polled until the response or an error is there.
/// </summary>
public interface IConnector {
	void setMetaData(String key, String val);
	void setRequest(Byte[] data);
	void send();
	Byte[] readResponse();
	CommState status();
	Exception errorObject();
	void clearErrorObj();
	int getRetries();
}
}
