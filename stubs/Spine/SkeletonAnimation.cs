// Stand-in for the Spine runtime: a skeleton component that keeps its data asset, loop flag and
// animation name; nothing is drawn.
using UnityEngine;

namespace Spine
{
    public class TrackEntry
    {
        public string Animation { get; internal set; }
        public bool Loop { get; internal set; }
        public float StartTime { get; internal set; }
    }

    public class AnimationState
    {
        private readonly SkeletonAnimation owner;

        internal AnimationState(SkeletonAnimation owner) { this.owner = owner; }

        /// <summary>Starts the named animation on the track again from its beginning.</summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            owner.current = new TrackEntry { Animation = animationName, Loop = loop, StartTime = Time.time };
            return owner.current;
        }

        public TrackEntry GetCurrent(int trackIndex) { return owner.current; }
    }
}

public class SkeletonDataAsset : ScriptableObject { }

public class SkeletonAnimation : MonoBehaviour
{
    public SkeletonDataAsset skeletonDataAsset;
    public bool loop;
    public Spine.AnimationState state;
    internal Spine.TrackEntry current;

    /// <summary>Setting the name starts that animation with the component's loop flag.</summary>
    public string AnimationName
    {
        get { return current != null ? current.Animation : null; }
        set { if (state == null) Initialize(false); state.SetAnimation(0, value, loop); }
    }

    public void Initialize(bool overwrite)
    {
        if (state == null || overwrite) state = new Spine.AnimationState(this);
    }
}
