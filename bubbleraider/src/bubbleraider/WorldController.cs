using UnityEngine;

namespace bubbleraider
{
	/// <summary>
	/// Runs the world map scene beside its MapHandle: hands the handle to BAM, loads the stored
	/// bundles and asks for the next outdated one, lays the map out once they are ready, then keeps
	/// it fitted to the screen.
	/// </summary>
	public class WorldController : MonoBehaviour
	{
		private string lastArea;

		void Start()
		{
			BAM.Instance.MapHandler = GetComponent<MapHandle>();
			BAM.Instance.loadDownloadedBundles();
			BAM.Instance.checkIfBundlesNeeded();
		}

		void Update()
		{
			if (lastArea == null)
			{
				if (BAM.Instance.AllDownloadedAssetsReady)
					lastArea = BAM.Instance.setupMapPrefabs();
				return;
			}
			BAM.Instance.ResizeSpriteToScreen(lastArea);
		}
	}
}
