/*
 * Holds one bubble's type, grid cell and motion state, and moves it each frame through a small
 * state machine. Update moves a fired ball along (dx, dy) while MOVING, drops it with growing
 * speed while FALLING until it passes below y = -4 and is destroyed, and hides its renderers after
 * a frame countdown while DEAD. setSpriteCollection must come before init, because init calls
 * ChangeSprite, which reads the collection for every type except BLACKHOLE. Static helpers
 * translate between level-text characters and BallType values. DOTween moves the "graphic" child
 * for the wobble and black-hole effects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using library.render;
using DG.Tweening;

namespace bubbleraider.level.objects
{
	public class Ball : MonoBehaviour
	{
		/// <summary>
		/// Base amount added to dy on each FALLING frame; fallMod adds up to 0.01 more, so a ball's
		/// per-frame gravity is between 0.01 and 0.02.
		/// </summary>
		public const float FALL_RATE = 0.01f;

		public BallType type;

		//flag for themed special ball
		int _pathPrefix = 0;

		public bool attachedToRoof = false;

		/// <summary>
		/// Velocity in frame units: MOVING scales it by speed each frame, while FALLING treats dy
		/// as the downward step and counts only its positive part.
		/// </summary>
		public float dx = 0;
		public float dy = 0;
		public int gridX = 0;
		public int gridY = 0;
		public bool animated = false;
		
		private bool _blackholed = false;
		private bool _meteored = false;
		private Ball _blackhole;
		private int _portaled = 0;
		private bool fromInventory = false;
		public bool collidable = true;
		public BallState state;

		public string resourceName;

		protected Renderer[] renderers;
		/// <summary>
		/// Per-frame multiplier on dx/dy, not scaled by Time.deltaTime; dx = 1 moves the ball 0.11
		/// units per frame.
		/// </summary>
		private float speed = 0.11f;
		/// <summary>
		/// Frames counted since entering DEAD; compared against thresholds that grow with
		/// deathDelay.
		/// </summary>
		private int waitcounter = 0;

        private SpriteCollection sprites;
        private Animator shine_animator;

		protected Transform ballGraphicTrans;
		protected CircleCollider2D ballCollsion2d;
		protected GameWorld world;
		private float frameAccumulator = 0;
		private string oldLabel = "idle";
		private float fps = 60;
		private Transform ballTransform;
		/// <summary>
		/// Random value in [0, 1] chosen in init; each FALLING frame adds fallMod / 100 extra to
		/// dy, so loose balls fall at slightly different rates.
		/// </summary>
		private float fallMod = 0;
		private float fallLateral = 0;
		/// <summary>
		/// Set by playShine; each unit postpones the hiding of the ball by three frames in the DEAD
		/// countdown.
		/// </summary>
		private float deathDelay = 0;
		private string _theme = string.Empty;
		
		public enum BallState
		{
			READYTOFIRE,
			MOVING,
			STOPPED,
			FALLING,
			DELETING,
			DEAD,
			Waiting
		}

		public enum BallType
		{
			RED,
			GREEN,
			BLUE,
			YELLOW,
			ORANGE,
			BLACK,
			WHITE,
			VIOLET,
			STONE,
			RANDOM,
			//specials
			BOMB,
			RAINBOW,
			HEART,
			SKULL,
			HAMMER,
			LIGHTNING,
			COIN,
			CRYSTALSKULL,
			DEATH,
			AIRBUBBLE,
			BLACKHOLE,
			WHITEHOLE,
			WORMHOLE,
			MIRRORBALL,
			METEOR
		}

		/// <summary>
		/// Unity runs Start before this object's first Update, so any state assigned before then is
		/// replaced by STOPPED.
		/// </summary>
		void Start ()
		{
			setState(BallState.STOPPED);
			this.shine_animator = GetComponentInChildren<Animator>();
			this.renderers = GetComponentsInChildren<Renderer>();
			ballTransform = transform;
		}		

		/// <summary>
		/// The type must already be set, since the sprite is picked from it here; fall randomness
		/// is rolled once per ball.
		/// </summary>
		public void init(GameWorld gameWorld)
		{
			this.world = gameWorld;

			fallMod = UnityEngine.Random.Range(0f, 1f);
			fallLateral = UnityEngine.Random.Range(-0.5f, 0.5f);

			ChangeSprite(this.type);
			ballTransform = transform;
		}

		public void setSpriteCollection(SpriteCollection sprColl)
		{
			this.sprites = sprColl;
		}

		/// <summary>
		/// Starts the shine animation and hands the rest to Update's DEAD branch, which hides the
		/// ball after roughly 21 + 3 × delay frames.
		/// </summary>
		public void playShine(float delay)
		{
			activeParticles();
			deathDelay = delay;
            shine_animator.SetBool("shine", true);
			setState(BallState.DEAD);
		}

		/// <summary>
		/// Characters used in level text. METEOR has no entry, so getTypeFromChar never yields it
		/// and getCharFromType returns an empty string for it.
		/// </summary>
		private static Dictionary<string, BallType> BALL_CHAR_MAPPING = new Dictionary<string, BallType>()
		{ 
			{  "r", BallType.RED },
			{  "g", BallType.GREEN },
			{  "b", BallType.BLUE },
			{  "y", BallType.YELLOW },
			{  "o", BallType.ORANGE },
			{  "k", BallType.BLACK },
			{  "w", BallType.WHITE },
			{  "v", BallType.VIOLET },
			{  "s", BallType.STONE },
			{  "x", BallType.RANDOM },
			{  "1", BallType.BOMB },
			{  "2", BallType.RAINBOW },
			{  "3", BallType.HEART },
			{  "4", BallType.SKULL },
			{  "5", BallType.HAMMER },
			{  "6", BallType.LIGHTNING },
			{  "7", BallType.COIN },
			{  "8", BallType.CRYSTALSKULL },
			{  "9", BallType.DEATH },
			{  "0", BallType.AIRBUBBLE },
			{  ">", BallType.BLACKHOLE },
			{  "<", BallType.WHITEHOLE },
			{  "@", BallType.WORMHOLE },
			{  "%", BallType.MIRRORBALL }
        };

		public void activeParticles()
        {
        }

		void Update ()
		{
			switch (this.state)
			{
                case BallState.MOVING:
				{
					if(world != null)
					{
						if(world.CheckIfPaused())
						{
							return;
						}
					}
					
                    // A null world means the ball moves without any pause check.
                    x += dx * speed;
                    y += dy * speed;
                    break;
				}
				case BallState.FALLING:
				{
					// Only the positive part of dy moves the ball, so a ball released with an
					// upward dy first hangs until gravity turns dy positive; e.g. dy = -0.02 and
					// fallMod = 0.5 give steps 0, 0, then 0.01.
					y -= Mathf.Max(dy, 0);

					dy += FALL_RATE + fallMod / 100.0f;

					// DELETING is set before Destroy because Unity removes the object only at the
					// end of the frame.
					if (y < -4)
					{
						setState(BallState.DELETING);

						Destroy (this.gameObject);
					}
					break;
				}
				case BallState.DEAD:
				{
					// A delay under 10 makes the root renderer's material fully transparent at
					// once; longer delays keep it visible until the counter disables it.
					if(deathDelay < 10)
					{
						GetComponent<Renderer>().material.color = new Color(0,0,0,0);
					}
				
                    // The float equality holds only when 10 + 3 × deathDelay is whole; the later
                    // branch hides everything regardless. With deathDelay 2 the root renderer goes
                    // off at counter 16, and after the counter reaches 27 the next frame hides all
                    // child renderers and switches to Waiting.
                    if (this.waitcounter == 10 + (this.deathDelay * 3))
                    {
                        GetComponent<Renderer>().enabled = false;
                    }
                    if (this.waitcounter > 20 + (this.deathDelay * 3))
                    {
                        GetComponent<Renderer>().enabled = false;
                        foreach (Renderer r in renderers)
                        {
                            r.enabled = false;
                        }
                        this.setState(BallState.Waiting);
                    }
                    else
                    {
                        this.waitcounter += 1;
                    }
                    break;
                }
                case BallState.Waiting:
					break;
                // STOPPED, READYTOFIRE and DELETING balls have their velocity zeroed on every
                // frame.
                default:
                    
                    this.dx = 0f;
                    this.dy = 0f;
                   
                    break;
            }
		}
			
		public void ChangeSprite(BallType colourType)
		{
			var ballGraphic = this.transform.FindChild("graphic");

			// Each call for BLACKHOLE adds a new Spine skeleton child under "graphic" instead of
			// setting a sprite.
			if(colourType == BallType.BLACKHOLE)
			{
				GameObject graphic = new GameObject("anim");
				graphic.transform.SetParent(ballGraphic);
				graphic.transform.localPosition = Vector3.zero;
				graphic.transform.localScale = Vector3.one;
				
				var anim = graphic.AddComponent<SkeletonAnimation>();
				anim.skeletonDataAsset = Resources.Load<SkeletonDataAsset>("Animation/Bubbles/quicksand/skeleton_SkeletonData");
				anim.loop = true;
				anim.Initialize(true);
				anim.AnimationName = "animation";
			}
			else
			{
				// Later rules override earlier ones: the theme name, then the numeric prefix, then
				// STONE. With RED (0) and theme "t" the name is "t_ball_0"; with pathPrefix 2 it
				// is "sprites_bubbles_2_0"; STONE always asks for "ball_8".
				string name = theme + "_ball_" + (int)colourType;
				
				if(pathPrefix > 0)
				{
					name = "sprites_bubbles_" + pathPrefix + "_" + (int)colourType;
				}
				
				if(colourType == BallType.STONE)
				{
					name = "ball_" + (int)colourType;
				}
				
				// Falls back to the plain "ball_<n>" sprite when the themed or prefixed name is
				// not in the collection.
				if(sprites.containsSprite(name))
				{
					ballGraphic.GetComponent<SpriteRenderer>().sprite = sprites.GetSprite(name);
				}
				else
				{
					ballGraphic.GetComponent<SpriteRenderer>().sprite = sprites.GetSprite("ball_" + (int)colourType);
				} 
			}
		}

		public void setState(BallState newState)
		{
			this.state = newState;
		}

		public BallState getState()
		{
			return this.state;
		}

		/// <summary>
		/// True only for the eight plain colours; stone, random and every special type are refused.
		/// </summary>
		public bool canBeAddedToCannon()
		{
			switch(type)
			{
				case BallType.RED:
				case BallType.GREEN:
				case BallType.BLUE:
				case BallType.YELLOW:
				case BallType.ORANGE:
				case BallType.BLACK:
				case BallType.WHITE:
				case BallType.VIOLET:
				{
					return true;
				}
				default: 
					return false;
			}
		}
		
        /// <summary>
        /// Nudges the graphic child relative to origin and tweens it back after 0.1 s. The offset
        /// is diff × dir × min(rangeMod / (dist² × forceMod), 50); the default dir of -1 pulls
        /// toward origin. At distance 2 with the defaults the scale is 5 / 500 = 0.01, an offset of
        /// length 0.02.
        /// </summary>
        public void wobble(Vector2 origin, int rangeMod = 20, int forceMod = 500, int delayM = 1000, int dir = -1)
        {
			var ballGraphic = this.transform.FindChild("graphic");
			
			Vector3 pos = ballGraphic.position;
			
			Vector2 diff = new Vector2();

            diff.x = pos.x - origin.x;
			diff.y = pos.y - origin.y;
			
            float delay = diff.magnitude;
            var force = rangeMod / (delay * delay);

            float falloff = delay / (float)delayM;
			
            
            if (dir < 0)
            {
                falloff = (0.05f) - (delay / (float)delayM);
            }

			ballGraphic.GetComponent<Transform>().DOLocalMove((Vector3)diff * dir * (Mathf.Min( force / forceMod, 50)  ), 0.1f);
			ballGraphic.GetComponent<Transform>().DOLocalMove((Vector3)Vector2.zero, 0.1f).SetDelay(0.1f);
        }

		/// <summary>
		/// The graphic transform is looked up once and cached. Each call adds another
		/// CircleCollider2D, and only the latest one is kept for removeCollider.
		/// </summary>
		public void addCollider()
		{
			if(ballGraphicTrans != null)
				ballCollsion2d = ballGraphicTrans.gameObject.AddComponent<CircleCollider2D>();
			else
			{
				ballGraphicTrans = transform.FindChild("graphic");
				ballCollsion2d = ballGraphicTrans.gameObject.AddComponent<CircleCollider2D>();
			}
		}
		
		/// <summary>
		/// Destroys the most recently added collider after delay seconds; does nothing if none was
		/// added.
		/// </summary>
		public void removeCollider(float delay)
		{
			if(ballCollsion2d != null)
			{
				Destroy(ballCollsion2d, delay);
			}
		}

		/// <summary>
		/// Same pull as wobble with a larger default divisor: at distance 2 the scale is 5 / 1000 =
		/// 0.005, an offset of length 0.01.
		/// </summary>
		public void blackholeWarp(Vector2 origin, int rangeMod = 20, int forceMod = 1000, int delayM = 50, int dir = -1)
        {
			var ballGraphic = this.transform.FindChild("graphic");
			
			Vector3 pos = ballGraphic.position;
			
			Vector2 diff = new Vector2();
            diff.x = pos.x - origin.x;
			diff.y = pos.y - origin.y;
			
            float delay = diff.magnitude;
            var force = rangeMod / (delay * delay);

			float falloff = (0.25f) - (delay / (float)delayM);

            
            ballGraphic.GetComponent<Transform>().DOLocalMove((Vector3)diff * dir * (Mathf.Min( force / forceMod, 50f)), 0.1f);
			ballGraphic.GetComponent<Transform>().DOLocalMove((Vector3)Vector2.zero, 0.1f).SetDelay(0.1f);
        }

		/// <summary>
		/// Moves the graphic by the world-space gap to origin, with z set to origin.z - 1, while
		/// shrinking it to 0.1 scale over 0.25 s. Unlike wobble, there is no tween back.
		/// </summary>
		public void blackholeWarp2(Vector3 origin, int rangeMod = 20, int forceMod = 1000, int delayM = 50, int dir = -1)
        {
			var ballGraphic = this.transform.FindChild("graphic");
			
			Vector3 pos = ballGraphic.position;
			
			Vector3 diff = new Vector3();
			
			diff.x = origin.x - pos.x;
			diff.y = origin.y - pos.y;
			diff.z = origin.z - 1;
			ballGraphic.GetComponent<Transform>().DOLocalMove(diff, 0.25f);
			ballGraphic.GetComponent<Transform>().DOScale(0.1f, 0.25f);
        }		
	
		public void animate()
		{
			if (animated)
			{
				var label = "idle";
				
				switch (state)
				{
					case BallState.STOPPED:
						break;
                    default:
						label = "idle";
						break;
				}

				if (label != oldLabel)
				{
					oldLabel = label;
				}
			}
		}
		
		/// <summary>
		/// Exact, case-sensitive lookup: "r" gives 0, while "R" or an unmapped string gives -1.
		/// </summary>
		public static int getTypeFromChar(string inp)
		{
			int result = -1;
			BallType type;
			if (BALL_CHAR_MAPPING.TryGetValue(inp, out type))
			{
				result = (int)type;
			}
			
			return result;
		}
		
		/// <summary>
		/// Linear reverse search of the mapping; types without a character, such as METEOR (24),
		/// return an empty string.
		/// </summary>
		public static string getCharFromType(int type)
		{
			string result = string.Empty;
			
			//simplest reversal algorithm to search dictionary for val
			if (BALL_CHAR_MAPPING.ContainsValue((BallType)type))
			{
				result = BALL_CHAR_MAPPING.FirstOrDefault(kvp => (int)kvp.Value == type).Key;
			}
			
			return result;
		}
		
		/// <summary>
		/// World-space position through ballTransform, which is assigned in Start and init; the
		/// setter keeps the current y and z.
		/// </summary>
		public float x
		{
			get 
			{ 
				return  ballTransform.position.x; 
			}
			set 
			{ 
				if(gameObject == null)
					return;
				ballTransform.position = new Vector3(value, transform.position.y, transform.position.z); 
			}
		}
		
		/// <summary>
		/// World-space y; the setter keeps the current x and z.
		/// </summary>
		public float y
		{
			get 
			{ 
				return ballTransform.position.y; 
			}
			set 
			{ 
				if(gameObject == null)
					return;
				ballTransform.position = new Vector3(transform.position.x, value, transform.position.z); 
			}
		}
		
		public int pathPrefix
		{
			get 
			{ 
				return this._pathPrefix; 
			}
			set 
			{ 
				this._pathPrefix = value; 
			}
		}
		
		public string theme
		{
			get { return this._theme; }
			set { this._theme = value; }
		}
		
		public bool blackholed
		{
			get 
			{ 
				return this._blackholed; 
			}
			set 
			{ 
				this._blackholed = value; 
			}
		}
		
		public bool Meteored
		{
			get 
			{ 
				return this._meteored; 
			}
			set 
			{ 
				this._meteored = value; 
			}
		}
				
		public Ball Blackhole
		{
			get 
			{ 
				return this._blackhole; 
			}
			set 
			{ 
				this._blackhole = value; 
			}
		}
		
		/// <summary>
		/// Exposes the private fromInventory flag under a different name.
		/// </summary>
		public bool fromCannon
		{
			get 
			{ 
				return this.fromInventory; 
			}
			set 
			{ 
				this.fromInventory = value; 
			}
		}
		
		/// <summary>
		/// Read-only count, raised only through incPortaled.
		/// </summary>
		public int portaled
		{
			get 
			{ 
				return this._portaled; 
			}
		}
		
		public void incPortaled(int value = 1)
		{
			this._portaled += value;
		}
		
		/// <summary>
		/// STONE, RANDOM, METEOR and the eight colours count as not special.
		/// </summary>
		public bool isSpecial()
        {
			switch (this.type)
			{
				case BallType.BOMB:
				case BallType.RAINBOW:
				case BallType.HEART:
				case BallType.SKULL:
				case BallType.HAMMER:
				case BallType.LIGHTNING:
				case BallType.COIN:
				case BallType.CRYSTALSKULL:
				case BallType.DEATH:
				case BallType.AIRBUBBLE:
				case BallType.BLACKHOLE:
				case BallType.WHITEHOLE:
				case BallType.WORMHOLE:
				case BallType.MIRRORBALL:
					return true;
				default:
				{
					return false;
				}
			}
        }
		
		/// <summary>
		/// True for a special ball unless its type equals excludeType; with RAINBOW excluded, a
		/// rainbow ball gives false and a bomb gives true.
		/// </summary>
		public bool isSpecialException(BallType excludeType)
		{
			bool result = false;
			
			if(isSpecial())
				result = true;
			
			if(this.type == excludeType)
				result = false;
			
			return result;
		}
	}
}
