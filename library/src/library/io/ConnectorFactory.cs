/*
 * Hands out one lazily created shared factory that builds a new HttpConnector for each URL.
 */
namespace library.io {
public class ConnectorFactory {
	private static ConnectorFactory instance;

	public ConnectorFactory() {

	}

	public static ConnectorFactory getInstance() {
		if ( instance == null ) {
			instance = new ConnectorFactory();
		}
		return instance;
	}

	public IConnector createConnector(string url) {
		return new HttpConnector(url);
	}

}
}
