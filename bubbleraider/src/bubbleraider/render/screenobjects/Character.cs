using System;
using UnityEngine;
using bubbleraider.level;

namespace bubbleraider.render.screenobjects
{
	/// <summary>
	/// The mascot beside the cannon. Each state plays its animation on the Spine component; passing
	/// the spare ball ends after PASSING_TIME, calls back and returns to idle, or to scared while
	/// Scared is set.
	/// </summary>
	public class Character : MonoBehaviour
	{
		public const float PASSING_TIME = 0.5f;

		private Action callback;
		private SkeletonAnimation skeleton;
		private GameDisplayContainer.CHAR_STATE state = GameDisplayContainer.CHAR_STATE.IDLE;
		private float passingEnds;

		public bool Scared { get; set; }

		void Awake()
		{
			skeleton = GetComponent<SkeletonAnimation>();
			if (skeleton == null)
				skeleton = gameObject.AddComponent<SkeletonAnimation>();
			skeleton.Initialize(false);
		}

		public void setCallback(Action callback)
		{
			this.callback = callback;
		}

		public void setScale(float scale)
		{
			transform.localScale = new Vector3(scale, scale, scale);
		}

		/// <summary>
		/// The animation is named after the state, e.g. "passing"; only passing plays once.
		/// </summary>
		public void switchState(GameDisplayContainer.CHAR_STATE newState)
		{
			state = newState;
			bool passing = newState == GameDisplayContainer.CHAR_STATE.PASSING;
			skeleton.state.SetAnimation(0, newState.ToString().ToLower(), !passing);
			if (passing)
				passingEnds = Time.time + PASSING_TIME;
		}

		void Update()
		{
			if (state == GameDisplayContainer.CHAR_STATE.PASSING && Time.time >= passingEnds)
			{
				switchState(Scared ? GameDisplayContainer.CHAR_STATE.SCARED : GameDisplayContainer.CHAR_STATE.IDLE);
				if (callback != null)
					callback();
			}
		}
	}
}
