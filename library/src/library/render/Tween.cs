/*
 * Moves GameObjects toward target world positions over frames. TweenTo and TweenDown queue a
 * TweenData record; Update waits out each delay, eases toward the target, then snaps there, runs
 * the callback and drops the record.
 */
using System.Collections.Generic;
using UnityEngine;


namespace library.render
{
public class Tween : MonoBehaviour
{
	List<TweenData> tweens = new List<TweenData> ();
	void Start ()
	{
		
	}

	void Update ()
	{
		if (tweens.Count > 0) {
			for (int i = 0; i < tweens.Count; i++) {
				if (tweens [i].TweenSpeed < 1000.0f) {
					if (tweens [i].Delay <= 0.0f) {
						// TweenSpeed is the lerp fraction from the current position, growing by
						// deltaTime times Speed over the remaining distance; speed 1, distance 2
						// and a 0.02 frame add 0.01.
						tweens [i].TweenSpeed += Time.deltaTime * tweens [i].Speed / (Vector3.Distance (tweens [i].Handle.transform.position, tweens [i].To));
						tweens [i].Handle.transform.position = Vector3.Lerp (tweens [i].Handle.transform.position, tweens [i].To, tweens [i].TweenSpeed);
					} else {
						tweens [i].Delay -= Time.deltaTime;
					}
				} else {
					tweens [i].Handle.transform.position = tweens [i].To;

					if (tweens [i].Callback != null) {
						tweens [i].Callback ();
					}
					// Removing inside the loop shifts the next tween into this index, so the
					// index steps back to update that tween this frame too.
					tweens.Remove (tweens [i]);
					i--;
				}
			}
		}
	}

	public void TweenTo (GameObject obj, Vector3 to, float speed = 1, float delay = 0f, TweenData.tweenCompleteCallback callback = null)
	{
		TweenData tween = new TweenData (obj, to, speed, delay, callback);
		tweens.Add (tween);
		
	}

	public void TweenDown (GameObject obj, float amount, float speed = 1, float delay = 0f, TweenData.tweenCompleteCallback callback = null)
	{
		// The target is fixed from the world position at call time, not when the delay ends.
		Vector3 to = new Vector3 (obj.transform.position.x, obj.transform.position.y - amount, obj.transform.position.z);
		TweenData tween = new TweenData (obj, to, speed, delay, callback);
		tweens.Add (tween);
	}
	

}
}
