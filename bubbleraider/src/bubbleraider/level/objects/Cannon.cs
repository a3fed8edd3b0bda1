/*
 * Turns touch, keyboard and analog-stick input into cannon aim and into fire or swap requests sent
 * to the GameWorld found by name in Start. Unless the world shows its mask, Update runs
 * hold-aiming, release, keyboard and stick handling each frame, in that order. While a press is
 * held, it records whether it began on the "SwapHitbox" collider on layer 9 or with a UI element
 * selected. On release it then either asks the world to swap balls, fires along getGunRotation, or
 * does nothing. The aim point is kept in currentTargetPoint2D, and getGunRotation derives the
 * firing angle from it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using library.sys;

namespace bubbleraider.level.objects
{
	public class Cannon : MonoBehaviour
	{
		public GameObject ball;
		public GameObject targetPoint;

		private Vector3 mousePos;
		protected bool fireCocked;

		public bool canFire;
		/// <summary>
		/// The stored aim point is divided by this before the angle is computed; the cannon
		/// position is not.
		/// </summary>
		public float scaleFactor = 1;

		public float currentAngle = 0;
		/// <summary>
		/// Follows the touch only when the angle is within 15–165 degrees; otherwise it is copied
		/// from the targetPoint object.
		/// </summary>
		public Vector2 targetPoint2D;

		private Vector2 currentTargetPoint2D;

		private GameWorld gameWorld;

		private bool touchedBallBag = false;

		private EventSystem eventSystem;

		public bool TouchedBallBag
		{
			get { return this.touchedBallBag; }
		}
		
		private bool touchUIButton = false;

		/// <summary>
		/// True between presses. The first held frame resets the UI and bag flags and clears it,
		/// and OnTouchUp sets it again.
		/// </summary>
		protected bool firstTouch = true;
		
		// Use this for initialization
		void Start ()
		{
            this.gameWorld = GameObject.Find("GameWorld").GetComponent<GameWorld>();
        }

		protected bool startedOnBag;

		// Update is called once per frame
		void Update ()
		{
			if(gameWorld.isMaskDisplayed())
				return;
			OnTouch();
			OnTouchUp();
			keyboardControls();
			psvitaControls();
		}
		
		protected void onTouchDown()
		{
			if(InputHandler.GetTouchDown(0))
			{
				touchUIButton = false;
				if (UnityEngine.Camera.main == null) return;
				if(EventSystem.current != null)
				{
					eventSystem = EventSystem.current;
				}
				if(eventSystem != null)
				{
					if(eventSystem.IsPointerOverGameObject())
					{
						touchUIButton = true;
					}
				}

				var position = UnityEngine.Camera.main.ScreenToWorldPoint(InputHandler.GetTouchPosition(0));
				// Limits the casts to physics layer 9.
				int layerMask = (1 << 9);

				RaycastHit2D[] hits; 
				
				// Start and end are the same point, so this finds the colliders under the touch
				// position.
				hits = Physics2D.LinecastAll(position, position, layerMask);
				
				startedOnBag = false;
				
				if(hits.Length > 0)
				{
					foreach(RaycastHit2D hit in hits)
					{
						if(hit.collider.name == "SwapHitbox")
						{
							startedOnBag = true;
							break;
						}				
					}
	            }
			}
		}
		
		protected void OnTouch()
		{
			if(InputHandler.GetTouch() && !gameWorld.CheckIfPaused())
			{
				if(gameWorld.gameplayState == GameWorld.GameState.WAITING || gameWorld.gameplayState == GameWorld.GameState.OUTRO)
				{
					return;
				}

				if(firstTouch)
				{
					touchUIButton = false;
					if (UnityEngine.Camera.main == null) return;
					if(EventSystem.current != null)
					{
						eventSystem = EventSystem.current;
					}
					if(eventSystem != null)
					{
						// Any UI element still selected marks the whole press as a UI touch, which
						// blocks both aiming and firing.
						if(eventSystem.currentSelectedGameObject != null)
						{
							touchUIButton = true;
						}
					}

                    startedOnBag = false;
				}	


			    var position = UnityEngine.Camera.main.ScreenToWorldPoint(InputHandler.GetTouchPosition(0));
				int layerMask = (1 << 9);

				RaycastHit2D[] hits; 
				
				hits = Physics2D.LinecastAll(position, position, layerMask);
				
				// touchedBallBag is refreshed every held frame, so dragging off the bag clears it;
				// startedOnBag is set only on a press's first frame.
				if(hits.Length > 0)
				{
					foreach(RaycastHit2D hit in hits)
					{
						if(hit.collider.name == "SwapHitbox")
						{
							touchedBallBag = true;
							if(firstTouch == true)
                            {
                                this.startedOnBag = true;
                            }
							break;
						}
						
					}
                }
                else
                {
                    touchedBallBag = false;
                }

				if(firstTouch)
				{
					firstTouch = false;
				}

                // While over the bag or UI, the aim and rotation are left unchanged.
                if (touchedBallBag || touchUIButton)
                {
                    return;
                }
				
				var mousepos = UnityEngine.Camera.main.ScreenToWorldPoint(InputHandler.GetTouchPosition(0));
				
				currentTargetPoint2D = new Vector2(mousepos.x, mousepos.y);
				
				currentAngle = this.getGunRotation();
	
				var rot = new Vector3(0, 0, currentAngle);

				if(currentAngle > 15 && currentAngle < 165)
				{
					targetPoint2D = currentTargetPoint2D;
				}
				else
				{
					targetPoint2D = new Vector2(targetPoint.transform.position.x, targetPoint.transform.position.y);
					
	            }

				// face returns values in (-180, 180], with 90 straight up. Targets to the right at
				// or below the cannon give values at or under -90, and this snaps them to the
				// right limit; e.g. a target down-right gives -135 and becomes 165, while
				// down-left gives -45, which the clamp raises to 15.
				if(rot.z < -90)
				{
					rot.z = 165;
				}

				rot.z = Mathf.Clamp(rot.z, 15, 165);

				// The transform's z becomes 90 minus the angle, so 15 gives 75 and 165 gives -75
				// (stored by Unity as 285), matching the 80/280 limits used by the keyboard and
				// stick.
				rot = -rot;
				
				rot.z += 90;
				
				transform.localEulerAngles = rot;
				
				canFire = true;
			}
		}
		
		protected void OnTouchUp()
		{
			if(InputHandler.GetTouchUp(0))
			{
				// Reset before the state check, so the next press starts fresh even during WAITING
				// or OUTRO.
				firstTouch = true;

				if(gameWorld.gameplayState == GameWorld.GameState.WAITING || gameWorld.gameplayState == GameWorld.GameState.OUTRO)
				{
					return;
				}
				
				if(!gameWorld.CheckIfPaused())
				{
					if(!touchUIButton)
					{
						// A release over the bag swaps balls only if the press also began there;
						// otherwise nothing happens and the flags stay as they are.
						if(touchedBallBag)
						{
							if(startedOnBag == true)
							{						
								gameWorld.swapBallTweens();
								touchedBallBag = false;
								startedOnBag = false;					
							}
						}
						else
						{
							// The angle comes from the last stored aim point and is not clamped
							// the way the cannon's rotation is.
							gameWorld.fire(this.getGunRotation(), false);
							touchedBallBag = false;
							startedOnBag = false;
						}
					}
				}
			}
		}

		public float getGunRotation()
		{
			float ang = face(currentTargetPoint2D.x/scaleFactor, currentTargetPoint2D.y/scaleFactor, transform.position.x, transform.position.y);
			return ang;
		}
		
		
		/// <summary>
		/// Returns degrees with 90 straight up. For a target up and to the left at (-1, 1) relative
		/// to the cannon, Atan(1 / -1) is -45°, adding 180 gives 135, and subtracting 90 gives 45;
		/// up-right gives 135. A target level with the cannon divides by zero and yields ±90 from
		/// Atan.
		/// </summary>
		public float face(float targetX, float targetY, float objX, float objY)
		{
			//http://answers.unity3d.com/questions/861560/calculating-direction-with-atan-function.html
			
			float ang = Mathf.Atan ((objX - targetX) / (objY - targetY));

			if(objY < targetY)
			{
				ang += Mathf.PI;
			}

			return ang / Mathf.Deg2Rad - 90; // convert to degrees
			
		}
		
		/// <summary>
		/// Turns at 80 degrees per second, accepting only z values below 80 or above 280, that is,
		/// within 80 degrees of straight up on either side. Holding M calls fire on every frame.
		/// </summary>
		public void keyboardControls()
		{
			float rot = 80;
			
			if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
			{
				var rot2 = transform.localEulerAngles + new Vector3(0, 0, rot * Time.deltaTime);
				if(rot2.z < 80 || rot2.z > 280)
				{
					transform.localEulerAngles = rot2;
					currentTargetPoint2D = targetPoint2D = new Vector2(targetPoint.transform.position.x, targetPoint.transform.position.y);
				}
			} 
			else if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
			{

				var rot2 = transform.localEulerAngles + new Vector3(0, 0, -rot * Time.deltaTime);
				if(rot2.z < 80 || rot2.z > 280)
				{
					transform.localEulerAngles = rot2;
					currentTargetPoint2D = targetPoint2D = new Vector2(targetPoint.transform.position.x, targetPoint.transform.position.y);
	            }
			} 

			if(Input.GetKey(KeyCode.M))
			{
				canFire = true;
				gameWorld.fire(getGunRotation(), false);
			}
		}
		
		/// <summary>
		/// Stick values within ±0.1 are ignored. Full deflection turns 150 degrees per second, and
		/// pushing right lowers z. Cross calls fire on every frame it is held.
		/// </summary>
		public void psvitaControls()
		{
			if(InputHandler.GetAxis(InputHandler.Sticks.LEFTSTICK_X) > 0.1f || InputHandler.GetAxis(InputHandler.Sticks.LEFTSTICK_X) < -0.1f)
			{
				var rot2 = transform.localEulerAngles + new Vector3(0, 0, -InputHandler.GetAxis(InputHandler.Sticks.LEFTSTICK_X) * (150 * Time.deltaTime));
				if(rot2.z < 80 || rot2.z > 280)
				{
					transform.localEulerAngles = rot2;
					currentTargetPoint2D = targetPoint2D = new Vector2(targetPoint.transform.position.x, targetPoint.transform.position.y);
	            }
			} 

			if(InputHandler.GetButton(InputHandler.Buttons.CROSS))
			{
				canFire = true;
				gameWorld.fire(getGunRotation(), false);
			}
		}
	}
}
