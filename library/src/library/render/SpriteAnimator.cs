/*
 * Turns sprite frame lists read from a JSON sheet description into named animations and steps
 * per-object playback through them. buildAnimsFromJson groups frame file names into AnimationData
 * entries in Animations. playAnim then binds the caller's uid to an animation type in
 * PlayingAnimations, advances that entry's frame index on every call and returns the stored frame
 * number. The shared Instance is created and initialised on first access; an animator built with
 * the constructor has null dictionaries until init is called.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace library.render
{
	public class SpriteAnimator
	{
		protected static SpriteAnimator instance;
		private Dictionary<string, SpriteAnimation> playingAnimations;
		private Dictionary<string, AnimationData> animations;
		
		public SpriteAnimator ()
		{
		}

		public Dictionary<string, SpriteAnimation> PlayingAnimations {
			get {
				return playingAnimations;
			}
			set {
				playingAnimations = value;
			}
		}

		public Dictionary<string, AnimationData> Animations {
			get {
				return animations;
			}
			set {
				animations = value;
			}
		}

		public static SpriteAnimator Instance{ 
			get {
				if (instance == null) {
					instance = new SpriteAnimator ();
					instance.init ();

				}
				return instance;
			}
		}

		public void init(){
			playingAnimations = new Dictionary<string, SpriteAnimation> ();
			animations = new Dictionary<string, AnimationData>();
		}

		/// <summary>
		/// File names are split at '_': every part but the last forms the animation id, and the
		/// last is the frame number, so "hero_walk_3.png" adds frame 3 to "hero_walk". A name with
		/// no '_' becomes an id with no frames. Frames keep their JSON order, and the last part
		/// must parse as an integer.
		/// </summary>
		public void buildAnimsFromJson(string jsonTitle, string bundle = null){
			Dictionary<string,System.Object> jsonData = library.sys.Assets.getInstance().getJson(jsonTitle,bundle,false);
			if (jsonData == null) {
				Debug.LogWarning ("#### json Data is null");
			}
				
			List<Dictionary<string,System.Object>> textureList = jsonData.getDictionaryListWithObject("frames");

			if (textureList == null) {
				Debug.LogWarning ("Could not load animations from: " + jsonTitle+", Bundle: "+bundle);
				return;
			}

			string animID = string.Empty;
			
			List<int> animFrames = new List<int>();
			List<string> splitId = new List<string>();
			
			bool createNow = false;
			
			for(int a=0;a<textureList.Count;a++){
				Dictionary<string,System.Object> textureData = textureList[a];
				
				string spriteName = textureData.getString("filename");		
				spriteName = spriteName.Replace(".png",string.Empty);
				
				string[] spliced = spriteName.Split('_');
				splitId = spliced.ToList();
				
				if(a == 0){
					animID = splitId[0];

					for(int i = 1; i < splitId.Count-1; i++)
						animID += "_"+splitId[i];
				}
				
				// Frames are grouped while consecutive names have the current id; the list must
				// be ordered by animation.
				if(string.Join("_", splitId.Take(Math.Max(splitId.Count-1, 1))) == animID){
					
					if(splitId.Count-1 > 0)
						animFrames.Add(int.Parse(splitId[splitId.Count-1]));
					
					if(a == textureList.Count-1)
						createNow = true;
				} else {
					createNow = true;
				}
				
				// For example, entries walk_1, walk_2 and run_1 create walk [1,2] at the third
				// entry, which then starts run with [1].
				if(createNow){
					createAnimation(animID,animFrames.ToArray());
					animFrames = new List<int>();
					
					animID = splitId[0];
					for(int i = 1; i < splitId.Count-1; i++)
						animID += "_"+splitId[i];
					
					if(splitId.Count-1 > 0)
						animFrames.Add(int.Parse(splitId[splitId.Count-1]));
					
					createNow = false;
				}
			}
			
			// A new id on the last entry starts a list that the loop does not close, so it is
			// created here; any other last id already exists and createAnimation keeps it.
			if(animFrames.Count > 0)
				createAnimation(animID,animFrames.ToArray());
		}
		
		/// <summary>
		/// The first animation stored under an id wins; a later group with the same id, for example
		/// one that follows frames of another animation, is dropped.
		/// </summary>
		private void createAnimation(string id,int[] frames){
			if (!Animations.ContainsKey (id)) {
				AnimationData data = new AnimationData ();
				data.id = id;
				data.animFrames = frames;

				Animations [id] = data;
			}
		}
		
		/// <summary>
		/// Ensures uid has a playing entry bound to animType. Switching to another known type
		/// rebinds the data but keeps currentFrameIdx; an unknown type clears an existing entry's
		/// data and adds no new entry.
		/// </summary>
		private bool checkData(string uid,string animType){
			if (uid == null)
				return false;
			if (animType == null)
				return false;
			if (PlayingAnimations == null)
				return false;
			
			if (PlayingAnimations.ContainsKey (uid)) {
				if(PlayingAnimations [uid].animData == null || PlayingAnimations[uid].animData.id != animType){
					
					if(Animations.ContainsKey(animType)){
						PlayingAnimations[uid].animData = Animations[animType];
					} else {
						PlayingAnimations[uid].animData = null;
						return false;
					}
				}
			} else {
				if(Animations.ContainsKey(animType)){
					
					SpriteAnimation anim = new SpriteAnimation();
					anim.animData = Animations[animType];
					anim.currentFrameIdx = 0;
					
					PlayingAnimations[uid] = anim;
				} else {
					return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// The index advances before the frame is read, so with frames [1,2,3] a new uid returns 2,
		/// then 3, then wraps to index 0 and returns 1. Types whose name contains "death" hold
		/// their last frame instead of wrapping. Returns -1 for a uid with no entry or with cleared
		/// data.
		/// </summary>
		public int playAnim(string uid,string animType,float frameupdate){
			
			checkData(uid,animType);
			if (PlayingAnimations.ContainsKey (uid)) {
				PlayingAnimations[uid].currentFrameIdx++;
				int currFrame = PlayingAnimations[uid].getFrameByIdx(playingAnimations[uid].currentFrameIdx);
				
				if(currFrame == -2){
					if(!animType.Contains("death")){
						playingAnimations[uid].currentFrameIdx = 0;
						currFrame = PlayingAnimations[uid].getFrameByIdx(playingAnimations[uid].currentFrameIdx);
					} else {
						currFrame = PlayingAnimations[uid].getFrameByIdx(PlayingAnimations[uid].getFrameCount()-1);
					}
				}

				return currFrame;
			}else {
				return -1;
			}
		}
	}

	public class AnimationData{
		public string id;
		public int[] animFrames;
	}

	public class SpriteAnimation{
		public AnimationData animData;
		public int currentFrameIdx;

		/// <summary>
		/// Reads the frame without advancing the index. Past the end it wraps to index 0, unless
		/// the last stored value is -3, which marks a hold: frames [4,5,-3] at index 3 return 5.
		/// </summary>
		public int getNextFrame(){
			if (animData == null || animData.animFrames == null || animData.animFrames.Count() == 0)
				return -2;
				
			if(currentFrameIdx>=getFrameCount()){
				if(animData.animFrames[animData.animFrames.Count()-1]==-3){
					return animData.animFrames[animData.animFrames.Count()-2];
				} else {
					currentFrameIdx = 0;
				}
			}
			
			return animData.animFrames[currentFrameIdx];
		}
		
		public int getFrameCount(){
			if (animData == null || animData.animFrames == null)
				return 0;
			
			return animData.animFrames.Count();
		}
		
		/// <summary>
		/// Returns -1 without data and -2 once idx reaches the frame count; playAnim uses -2 to
		/// detect the end.
		/// </summary>
		public int getFrameByIdx(int idx){
			if (animData == null || animData.animFrames == null)
				return -1;
			
			if (animData.animFrames.Count () > idx) {
				return animData.animFrames [idx];
			} else if (idx >= getFrameCount()) {
				return -2;
			} else {
				return -3;
			}
		}
	}
}
