/*
 * Holds the settings for one tween of a GameObject: a target position, a speed, a start delay, an
 * optional completion callback and a progress value kept in TweenSpeed. The class has no logic of
 * its own. Whatever runs the tween reads and writes these values through the properties. From is
 * not set by the constructor and stays a zero vector until it is assigned.
 */
using UnityEngine;

namespace library.render
{
	public class TweenData
	{

		public delegate void tweenCompleteCallback( );
		private tweenCompleteCallback callback;
		private Vector3 from;
		private Vector3 to;
		private float speed;
		private GameObject gameObjectHandle;
		private float tweenUpdateSpeed;
		private float delay;
		
		/// <summary>
		/// The handle is set only here and has no setter, so a TweenData keeps the same target
		/// object for its whole life. Passing null for the callback gives the same result as
		/// leaving it out.
		/// </summary>
		public TweenData( GameObject objHandle, Vector3 to, float speed = 1, float delay = 0, tweenCompleteCallback completeCallback = null )
		{
			gameObjectHandle = objHandle;
			this.to = to;
			this.speed = speed;
			tweenUpdateSpeed = 0;
			this.delay = delay;
			if( completeCallback != null )
			{
				callback = completeCallback;
			}
		}
		
		public tweenCompleteCallback Callback
		{
			get
			{
				return callback;
			}
			set
			{
				callback = value;
			}
		}
		
		public UnityEngine.Vector3 From
		{
			get
			{
				return from;
			}
			set
			{
				from = value;
			}
		}
		
		public UnityEngine.Vector3 To
		{
			get
			{
				return to;
			}
			set
			{
				to = value;
			}
		}
		
		public float Speed
		{
			get
			{
				return speed;
			}
			set
			{
				speed = value;
			}
		}
		
		public float Delay
		{
			get
			{
				return delay;
			}
			set
			{
				delay = value;
			}
		}
		
		public GameObject Handle
		{
			get
			{
				return gameObjectHandle;
			}
		}
		
		public float TweenSpeed
		{
			get
			{
				return tweenUpdateSpeed;
			}
			set
			{
				tweenUpdateSpeed = value;
			}
		}
	}
}
