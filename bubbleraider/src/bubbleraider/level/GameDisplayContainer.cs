/*
 * Builds and positions the play field, lays out the bubble grid and drives the character's mood
 * and the ball effects. The constructor finds named scene objects and derives board geometry: row
 * spacing, play area height, and the fail and fear lines. Callers must run setCenterPoint before
 * setWidth, and setZone and setWidth before init, because init reads the wall positions, zone and
 * FAIL_LINE. setGameType fixes topWall, which every grid conversion measures rows from. snapToGrid
 * turns a world position into a row and column and back, and setCharacterState checks fear before
 * it switches the character's animation state.
 */
namespace bubbleraider.level
{
	using DG.Tweening;
	using bubbleraider.utils;
	using bubbleraider.level.objects;
	using bubbleraider.render.screenobjects;
	using library.social;
	using library.render;
	using UnityEngine;


	public class GameDisplayContainer
	{
		/// <summary>
		/// Horizontal spacing between neighbouring columns; getGridX divides by it and getXlocation
		/// multiplies by it.
		/// </summary>
		public float BALL_SIZE = 0.3f;
		public float BALL_RADIUS = 0.35f;
		public float BALL_SQUARE_SIZE = 0.3025f;
		public float MIRRORBALL_SQUARE_SIZE = (0.75f * 0.75f);
		public float BALL_FULL_SIZE = 0.5f;
		public float BALL_FULL_SQUARE_SIZE = (0.75f * 0.75f);
		/// <summary>
		/// Vertical spacing between rows. With BALLS_HIGH at 14 it gives the constructor's play
		/// area height of 14 * 0.525 = 7.35.
		/// </summary>
		public float BALL_Y_OFFSET = 0.525f;
		/// <summary>
		/// Set to BALL_RADIUS in the constructor. getGridX subtracts it from a column whose parity
		/// is wrong for its row, so the int cast drops that column to its left neighbour.
		/// </summary>
		float BALL_X_OFFSET;
		public float PLAY_AREA_WIDTH;
		public float PLAY_AREA_HEIGHT;
		/// <summary>
		/// Y of the gun base, the character and the score stone; the fail and fear lines are
		/// measured from it.
		/// </summary>
		float GAME_BASELINE = -4.88f;
		float GAME_HEIGHT;
		public float FAIL_LINE;
		public float FEAR_LINE;
		float GAME_CHARACTER_SHIFT = 0.1f;
		float GAME_BARREL_SHIFT = .4f;
		float GAME_BAG_SHIFT = 3.5f;
		float BALLS_WIDE = 13;
		float BALLS_HIGH = 14; //create some extra room, box2d has some strangeness
		public float BALL_COLLISION_RADIUS = .75f; //largest item in the game, since the aim system relies on collision
		float centerPoint;

		string theme;
		int level;
		int zone;

		public GameObject gameDisplayContainer;
		public GameObject containerLeft;
		public GameObject containerRight;
		public GameObject containerTop;
		public GameObject background;

		public GameObject level_stone;
		public GameObject score_stone;

		public GameObject character;
		public GameObject gun;
		public GameObject gunBase;
		public GameObject failLine;

		public GameObject ballbag;
		public GameObject ballbagTop;

		public GameObject counterCircle;

		public GameObject ballSwapMarker;

		public GameObject onscreenBall;
		/// <summary>
		/// Must be set before setWidth and init, which scale sizes, positions and the container
		/// transform by it.
		/// </summary>
		public float scaleFactor = 1f;

		/// <summary>
		/// Y that row 0 hangs from. It is set by setGameType and lowered by dropTopWall, and
		/// getGridY and getYlocation read it.
		/// </summary>
		public float topWall;
		float containerLeftPos;
		float containerRightPos;
		float realRotation;

		bool repeatable = true;

		public CHAR_STATE characterState = CHAR_STATE.IDLE;
		/// <summary>
		/// While true, setCharacterState leaves the state as it is, unless checkFear clears the
		/// flag during that same call.
		/// </summary>
		public bool charBlocking;
		string characterAnim;

		private Character characterController;

		public enum CHAR_STATE
		{
			IDLE,
			EXCITED,
			SCARED,
			PASSING,
			LOSE,
			PASSINGOUT,
			HAPPY
		}

		public enum BallFX
		{
			BOMB,
			LIGHTNING,
			RAINBOW
		}

		GameWorld world;

		/// <summary>
		/// Every lookup is by scene object name. character must exist, because its Character
		/// component is read without a null check.
		/// </summary>
		public GameDisplayContainer(GameWorld world)
		{
			this.world = world;

			//Board size for this version of Bubble Blitz
			gameDisplayContainer = GameObject.Find("GameDisplayContainer");
			background = GameObject.Find("Background");
			containerLeft = GameObject.Find("ContainerLeft");
			containerRight = GameObject.Find("ContainerRight");
			containerTop = GameObject.Find("TopWall");
			character = GameObject.Find("Character");
			ballSwapMarker = GameObject.Find("SwapHitbox");
			gunBase = GameObject.Find("GunBase");
			gun = GameObject.Find("Gun");
			ballbag = GameObject.Find("spareBallShadow");
			ballbagTop = GameObject.Find("spareBall");

			level_stone = GameObject.Find("level_stone");
			score_stone = GameObject.Find("score_stone");

			failLine = GameObject.Find("red_fail_line");
            counterCircle = GameObject.Find("CounterCircle");

            // The fail line starts fully transparent, which matches previousShowState being false,
            // so checkFear only fades it in once danger is first reported.
            if (failLine != null)
            {
                failLineRenderer = failLine.GetComponent<SpriteRenderer>();
                if (failLineRenderer != null)
                {
                    Color c = failLineRenderer.color;
                    c.a = 0;
                    failLineRenderer.color = c;
                }
            }

			characterController = character.GetComponent<Character>();
			// When the character's passing animation ends, passingCompleteCallback reloads the
			// ball and returns play to aiming.
			characterController.setCallback(passingCompleteCallback);

			//set an offset in case we didn't set BALLS_WIDE to odd 
			BALL_X_OFFSET = BALL_RADIUS;

			// Unscaled board size: 14 rows * 0.525 = 7.35 high and 13 columns * 0.3 = 3.9 wide.
			PLAY_AREA_HEIGHT = BALLS_HIGH * BALL_Y_OFFSET;
			PLAY_AREA_WIDTH = BALLS_WIDE * BALL_SIZE;
			GAME_HEIGHT = PLAY_AREA_HEIGHT;

			//These can be changed on a per level basis as well
			FAIL_LINE = GAME_BASELINE - (3 * BALL_Y_OFFSET);
			// Both lines sit below the baseline here: FAIL_LINE = -4.88 - 1.575 = -6.455 and
			// FEAR_LINE = -4.88 - 2.1 = -6.98. setWidth replaces them.
			FEAR_LINE = GAME_BASELINE - (4 * BALL_Y_OFFSET);
		}

		public void setTheme(string ending)
		{
			theme = ending;
		}

		public void setLevel(int level)
		{
			this.level = level;
		}

		public void setZone(int zone)
		{
			this.zone = zone;
		}


		/// <summary>
		/// Call after setWidth so GAME_HEIGHT carries the scaled row spacing. With scale 1 the
		/// result is topWall = -4.88 + 7.35 = 2.47.
		/// </summary>
		public void setGameType(GameWorld.GameType type)
		{
			//Calculate the dynamic height of the top wall if the level requires
			topWall = GAME_BASELINE + GAME_HEIGHT;

			//Timeattack is always fixed
			if(type == GameWorld.GameType.TIMEATTACK || type == GameWorld.GameType.BATTLE)
			{
				// Time attack and battle boards hang their rows from y = 0 and ignore the computed
				// height.
				topWall = 0;
			}


		}

		/* ANDROID MODIFICATIONS START HERE */
		/**
		 * This changes the game's container based on the point value. This will
		 * normally be the center of the phone in the game.
		 * 
		 * @param	point
		 */
		public void setCenterPoint(float point)
		{
			centerPoint = point;
		}

		/// <summary>
		/// The walls are placed symmetrically around centerPoint; for example, centerPoint 0 and
		/// width 4 give -2 and 2. Each call multiplies the ball sizes, offsets and shifts by
		/// scaleFactor again, so their values depend on how many times this has run.
		/// </summary>
		public void setWidth(float width)
		{
			containerLeftPos = centerPoint - (width / 2);
			containerRightPos = centerPoint + (width / 2);


			gameDisplayContainer.transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);

			// Dividing the row count while multiplying the row spacing leaves PLAY_AREA_HEIGHT
			// unchanged; at scale 0.5, 28 rows * 0.2625 = 7.35.
			BALLS_HIGH /= scaleFactor;

			BALL_SIZE *= scaleFactor;
			BALL_RADIUS *= scaleFactor;

			BALL_SQUARE_SIZE *= scaleFactor;
			MIRRORBALL_SQUARE_SIZE *= scaleFactor;
			BALL_FULL_SQUARE_SIZE *= scaleFactor;

			BALL_Y_OFFSET *= scaleFactor;
			BALL_X_OFFSET *= scaleFactor;

			GAME_CHARACTER_SHIFT *= scaleFactor;
			GAME_BARREL_SHIFT *= scaleFactor;
			GAME_BAG_SHIFT *= scaleFactor;

			PLAY_AREA_HEIGHT = BALLS_HIGH * BALL_Y_OFFSET;
			GAME_HEIGHT = PLAY_AREA_HEIGHT;

			//These can be changed on a per level basis as well
			FAIL_LINE = GAME_BASELINE + (3 * BALL_Y_OFFSET);
			// Here the offsets are added, so at scale 1 FAIL_LINE = -4.88 + 1.575 = -3.305 and
			// FEAR_LINE = -4.88 + 2.1 = -2.78. These lie above the baseline, unlike the
			// constructor's values.
			FEAR_LINE = GAME_BASELINE + (4 * BALL_Y_OFFSET);
		}

		/* ANDROID MODIFICATIONS END HERE */


		public void setGunRotation(float rotation)
		{
			realRotation = rotation;
		}

		public float getGunRotation(float xp, float yp)
		{
			float ret = 1.0f;




			return ret;
		}

		public float getCurrentRotation()
		{
			return realRotation;
		}

		public float ballOriginX()
		{
			// Reads the gun's world position, so it only matches the layout after init has placed
			// the gun.
			return gun.transform.position.x;
		}

		public float ballOriginY()
		{
			return gun.transform.position.y;
		}

		public float containerLeftPosition()
		{
			return containerLeftPos;
		}

		public float containerRightPosition()
		{
			return containerRightPos;
		}

		public void dropTopWall(float target)
		{
			// Lowering the wall moves every row: getYlocation and getGridY both offset by topWall.
			topWall -= target;
		}

		public void setCharacterClip(string theme)
		{
		}

		/// <summary>
		/// Zones below 30 load the background and the three wall sprites from Resources by index.
		/// Higher zones take them from BAM.Instance. Wall sprites come in the order top, left,
		/// right.
		/// </summary>
		public void init()
		{
			//set up background and character (in the future these can have different visualizations)
			SpriteRenderer bgRenderer = background.AddComponent<SpriteRenderer>();
			int bgIndex = getBackgroundIndex();
			if (zone < 30)
			{
				bgRenderer.sprite = Resources.Load<Sprite>(@"Textures/backgrounds/background_" + bgIndex);
			}
			else
			{
				bgRenderer.sprite = BAM.Instance.getLevelBackground();
			}
            createAllEffects();
			//set up containers

			SpriteRenderer leftContainerRendererr = containerLeft.AddComponent<SpriteRenderer>();
			SpriteRenderer rightContainerRenderer = containerRight.AddComponent<SpriteRenderer>();
			SpriteRenderer topContainerRenderer = containerTop.AddComponent<SpriteRenderer>();

			
			// Zones 11 to 29 give indices 1100 to 2900 and zones up to 10 give the zone itself, so
			// the container id for these zones differs from the background index only when the
			// index is 3, which maps to 8.
			int cid = getContainerId(bgIndex);
			if (zone < 30)
			{
				SpriteCollection container = new SpriteCollection("Textures/containers/container_" + cid, null, null);
				leftContainerRendererr.sprite = container.GetSprite("container_" + cid + "_1");
				rightContainerRenderer.sprite = container.GetSprite("container_" + cid + "_2");
				topContainerRenderer.sprite = container.GetSprite("container_" + cid + "_0");
			}
			else
			{
				Sprite[] panelSprites = BAM.Instance.getLevelContainers();
				// If fewer than three sprites come back, the walls keep empty renderers and the
				// top-wall scaling below is skipped.
				if (panelSprites != null && panelSprites.Length > 2)
				{
					leftContainerRendererr.sprite = panelSprites[1];
					rightContainerRenderer.sprite = panelSprites[2];
					topContainerRenderer.sprite = panelSprites[0];
				}
			}


			Vector3 p = new Vector3(containerLeftPos, 10, 0);

			containerLeft.transform.position = p;
			p.x = containerRightPos;
			containerRight.transform.position = p;

			if(bgIndex >= 7000 && bgIndex < 8000)
			{
				containerLeft.transform.localScale = new Vector3 (1,1,1);
				containerRight.transform.localScale = new Vector3 (1,1,1);
			}


			// The magnitude of this vector is the board width, right minus left, and the top wall
			// and fail line are sized from it.
			Vector3 widthOfContainer = new Vector3 (containerLeftPos, 0, 0) - new Vector3 (containerRightPos, 0, 0);




			if (topContainerRenderer.sprite != null)
			{
				// Stretches the top wall sprite to the board width plus 15%. For a width of 4 and
				// a sprite 2 units wide, the scale is 2 * 1.15 = 2.3.
				float containerScale = widthOfContainer.magnitude / containerTop.GetComponent<SpriteRenderer> ().sprite.bounds.size.x;
				containerTop.transform.localScale = new Vector3 (containerScale * 1.15f ,containerTop.transform.localScale.y, containerTop.transform.localScale.z);
			}

			//adjust the width of the top to match, and attach the bottom line to the gun position

			if(bgIndex == 0 || bgIndex == 2500 || bgIndex == 6)
			{
				containerTop.transform.localScale = new Vector3(containerTop.transform.localScale.x * 1.3f,containerTop.transform.localScale.y,containerTop.transform.localScale.z);
			}

			// Only the y of the fail line moves; its x and z keep the scene values.
			failLine.transform.localScale = new Vector3 (widthOfContainer.magnitude * 6, failLine.transform.localScale.y / 4 , failLine.transform.localScale.z);

			failLine.transform.position = new Vector3 (failLine.transform.position.x, FAIL_LINE, failLine.transform.position.z);

			p.x = centerPoint;
			p.y = 10;
			p.z = -0.1f;

			containerTop.transform.position = p;



			// The character keeps its scene x plus a small shift and sits 2 units nearer in z than
			// before.
			Vector3 playThemePos = new Vector3(character.transform.position.x+GAME_CHARACTER_SHIFT*scaleFactor, GAME_BASELINE, character.transform.position.z-2);
			character.transform.position = playThemePos;
			character.GetComponent<Character>().setScale(scaleFactor);

			//place the gun
			playThemePos.x = centerPoint;
			playThemePos.y = GAME_BASELINE;
			playThemePos.z = 0.2f;
			gunBase.transform.position = playThemePos;

			// The barrel sits GAME_BARREL_SHIFT above the base, so ballOriginY reports that
			// height.
			playThemePos.y = GAME_BASELINE + GAME_BARREL_SHIFT;
			playThemePos.z = 0.1f;
			gun.transform.position = playThemePos;

			//place the balls in the bag
			playThemePos.z = -0.2f;
			playThemePos.x = centerPoint + 1.175f * scaleFactor;
			playThemePos.y = GAME_BASELINE + 0.16f*scaleFactor;
			ballbag.transform.position = playThemePos;

			playThemePos.z = -0.2f;
			playThemePos.x = centerPoint + 0.95f * scaleFactor;
			playThemePos.y = GAME_BASELINE + 0.7f*scaleFactor;

			float scoreY = GAME_BASELINE;
			float scoreX = 0;

			BoxCollider2D leftCollider = containerLeft.AddComponent<BoxCollider2D>();
			// Each side wall's box is shifted down by half its height, so the collider lies below
			// the wall object's origin. The top wall's box below is shifted up instead.
			leftCollider.offset = new Vector2(leftCollider.offset.x, -(leftCollider.size.y / 2));
			BoxCollider2D rightCollider = containerRight.AddComponent<BoxCollider2D>();
			rightCollider.offset = new Vector2(rightCollider.offset.x, -(rightCollider.size.y / 2));

			BoxCollider2D topCollider =  containerTop.AddComponent<BoxCollider2D>();
			topCollider.offset = new Vector2 (topCollider.offset.x,topCollider.size.y / 2);


			score_stone.transform.position = new Vector3(scoreX, scoreY, score_stone.transform.position.z);

			//for if we are skipping the intro
			world.tweenInContainers(GAME_BASELINE);

			// Parenting the counter circle to the container makes it follow the container's scale
			// and position.
			counterCircle.transform.SetParent(gameDisplayContainer.transform);
		}

		public GameObject getCharacter()
		{
			return character;
		}

		/// <summary>
		/// checkFear runs before the blocking test, so a change in fear or in the fail line still
		/// takes effect while the character is blocked.
		/// </summary>
		public void setCharacterState(CHAR_STATE newState)
		{
			checkFear(newState);

			if (charBlocking)
				return;
			
            characterState = newState;

            characterController.switchState(newState);
           
        }


		public void refreshLoadingBall(Ball loadingBall)
		{
			try
			{
			}
			catch (UnityException)
			{
			}
		}

        protected SpriteRenderer failLineRenderer;
        protected bool previousShowState = false;

		/// <summary>
		/// A LOSE request changes neither fear nor the fail line. Otherwise fear follows
		/// world.charFeared(), and any change in fear clears charBlocking.
		/// </summary>
		public void checkFear(CHAR_STATE newState)
		{
			if (newState != CHAR_STATE.LOSE)
            {
                if(world.charFeared())
                {
                    charBlocking = false; //force allow fear state
					// panicCount only counts the moment the character turns scared, not each call
					// while scared, so the achievement fires once the second panic is reached.
					if (!characterController.Scared)
                    {
                        world.panicCount++;

						if(world.panicCount == 2)
						{
							AchievementsManager.getInstance().publishAchievement("ACHIEVEMENT_ID_PLACEHOLDER", 100);
						}
                    }
                    characterController.Scared = true;
                }
                else
				    if(!world.charFeared() && characterController.Scared)
                {
					charBlocking = false; //ensure we allow fear state to be updated
					characterController.Scared = false;
                }

                if (failLineRenderer != null)
                {
                    bool dangePresent = world.triggerFailLine();

                    // The fade is started only when the danger result changes, so repeated calls
                    // with the same result start no new one-second tween.
                    if(previousShowState != dangePresent)
                    {
                        failLineRenderer.DOFade(dangePresent ? 1 : 0,1f);
                        previousShowState = dangePresent;
                    }
                }
			}
		}

		public void hideLoadingBall()
		{
			if (onscreenBall != null)
			{
				onscreenBall.GetComponent<Renderer>().enabled = false;
			}
		}

		private void gotoNextFrame(string label)
		{
			// Only a new label replaces characterAnim; when the same label repeats, the stored
			// value stays the same on every branch.
			if (label != characterAnim)
			{
				characterAnim = label;
			}
			else
			{
				if (!world.isTimeAttack() && world.isBattle())
				{
					if (!repeatable)
					{
						characterAnim = label;
					}
				}
			}

		}

		/// <summary>
		/// Columns alternate with rows: even rows hold even columns and odd rows hold odd ones. In
		/// an even row a raw column of 3 becomes 3 - 0.35 = 2.65 and casts to 2. In an odd row, 0
		/// is pushed to 1, and 4 becomes 3.65 and then 3.
		/// </summary>
		public int getGridX(float xp, float gridY)
		{
			xp = xp - containerLeftPosition();
			xp = xp / BALL_SIZE;
			xp = Mathf.Round(xp);
			// gridY can be negative; -1 % 2 is -1, which is not 0, so negative odd rows still take
			// the odd-row branch.
			if (gridY % 2 == 0)
			{
				if (xp % 2 != 0)
					xp = xp - BALL_X_OFFSET;
			}
			else
			{
				if (xp == 0)
				{
					xp = xp + 1;
				}
				else if (xp % 2 == 0)
					xp = xp - BALL_X_OFFSET;
			}
			return (int)xp;
		}

		/// <summary>
		/// Rows grow downward from topWall. Adding a third of the radius cancels the same offset in
		/// getYlocation, so with topWall 2.47 a ball at 1.828 gives -0.642 + 0.117 = -0.525, then 1
		/// after negating and dividing by 0.525.
		/// </summary>
		public int getGridY(float yp)
		{
			yp = yp - topWall;

			//This bit of code makes it so we don't have to be perfectly at 
			//yoffset in order to get the row and column right easily.
			yp = yp + (BALL_RADIUS / 3f);

			yp = -yp / BALL_Y_OFFSET;
			yp = Mathf.Round(yp);

			return (int)yp;
		}

		/// <summary>
		/// gy is ignored, because the row's parity already lives in gx. For example, gx 3 with the
		/// left wall at -2 gives -2 + 0.9 = -1.1.
		/// </summary>
		public float getXlocation(int gx, int gy)
		{
			float currXP = ((gx)) * BALL_SIZE;
			currXP += containerLeftPosition();
			return currXP;
		}

		public float getYlocation(int gy)
		{
			//0 is the top most, but gridy goes out negative, so we inverse positive it
			float currYP = -gy * BALL_Y_OFFSET;
			// Inverse of getGridY: row 1 with topWall 2.47 gives -0.525 + 2.47 - 0.117 = 1.828.
			currYP = currYP + topWall - (BALL_RADIUS / 3f);

			return currYP;
		}

		public void snapToGrid(Ball ball)
		{
			// The row is found first because getGridX needs its parity to choose the column.
			int gy = getGridY(ball.y);
			int gx = getGridX(ball.x, gy);

			ball.x = getXlocation(gx, gy);
			ball.y = getYlocation(gy);

			ball.gridX = gx;
			ball.gridY = gy;

			ball.name = "Ball - " + gx + ", " + gy;

			ball.state = Ball.BallState.STOPPED;
			ball.addCollider();
		}

		//hack to move it to the react location after the fact
		public void setGrid(Ball ball, int gx, int gy)
		{
			// Moves the ball to a cell without updating gridX, gridY, its state or its collider,
			// unlike snapToGrid.
			ball.x = getXlocation(gx, gy);
			ball.y = getYlocation(gy);
		}

		//used to transform the level into the proper background image

		public int getBackgroundIndex()
		{
			int id = 0;
			id = zone;
			if(id > 10)
			{
				id *= 100;
			}
			//force the animated assets  
			if(id > 7900)
			{
				switch(id)
				{
				case 8100:
					id = 8000;
					break;
				case 8300:
					id = 8200;
					break;
				case 8500:
					id = 8400;
					break;
				case 8700:
					id = 8600;
					break;
				case 8900:
					id = 8800;
					break;
				case 9100:
					id = 9000;
					break;
				case 9300:
					id = 9200;
					break;
				case 9500:
					id = 9400;
					break;
				case 9700:
					id = 9600;
					break;
				case 9900:
					id = 9800;
					break;
				case 10100:
					id = 10000;
					break;
				case 10300:
					id = 10200;
					break;
				case 10500:
					id = 10400;
					break;
				case 10700:
					id = 10600;
					break;
				case 10900:
					id = 10800;
					break;
				}
			}

			return id;
		}

		/// <summary>
		/// Groups background indices into shared container sets. For example, 3450 gives 3300, 7500
		/// gives 7000 and 4500 gives 4400. Exact boundaries such as 3200, 8000 and 9000 fall
		/// through unchanged, because several ranges use strict comparisons.
		/// </summary>
		public int getContainerId(int backgroundIndex)
		{
			int id = backgroundIndex;

			//exception for night blue
			if(backgroundIndex == 3)
			{
				id = 8;
			}

			//Brighter/lighter versions share their backgrounds
			//all animated backgrounds have differnet containers, high, med, and low detail
			//low detail uses just the 3000, 4000, 5000, 6000 regular containers
			//medium detail uses the containers that are used in the bottom area of the board
			//high detail uses the most ornate container which is in the middle of the board for animated backgrounds
			if(id > 3000)
			{
				if(id >= 3000 && id < 3200)
				{
					id = 3000;
				}
				else if(id >= 3300 && id < 3600)
				{
					id = 3300;
				}
				else if(id >= 3600 && id < 3900)
				{
					id = 3600;
				}
				else if(id >= 4000 && id < 4400)
				{
					id = 4000;
				}
				else if(id == 4500)
				{
					id = 4400;
				}
				else if(id == 4700)
				{
					id = 4600;
				}
				else if(id == 4700)
				{
					id = 4600;
				}
				else if(id == 4900)
				{
					id = 4800;
				}
				else if(id == 5200)
				{
					id = 5100;
				}
				else if(id > 5300 && id < 5900)
				{
					id = 5300;
				}
				else if(id == 6100)
				{
					id = 6000;
				}
				else if(id > 6300 && id < 7000)
				{
					id = 6300;
				}
				else if(id > 7000 && id < 8000)
				{
					id = 7000;
				}
				else if(id > 8000 && id < 9000)
				{
					id = 8000;
				}
				else if(id > 9000 && id < 10000)
				{
					id = 9000;
				}
				else if(id > 10000 && id < 11000)
				{
					id = 10000;
				}
			}

			return id;
		}

		protected void passingCompleteCallback()
		{
			world.refreshLoadingBall(false);

			// A game that is waiting keeps that state; any other state moves on to aiming once the
			// pass animation ends.
			if(world.gameplayState != GameWorld.GameState.WAITING)
			{
				world.setGameplayState(GameWorld.GameState.AIMING);
			}
		}

        #region FX Methods

        protected SkeletonAnimation _bombEffect;
        protected SkeletonAnimation _lightningEffect;
        protected SkeletonAnimation _rainbowEffect;

        /// <summary>
        /// Each effect is built once, set not to loop and left inactive. playBallEffect repositions
        /// and restarts the same instance each time.
        /// </summary>
        protected void createAllEffects()
        {
            Debug.Log("CREATE EFFECTS FOR BALLS");
            //bomb
            _bombEffect = new GameObject("Bomb Effect").AddComponent<SkeletonAnimation>();
            _bombEffect.skeletonDataAsset = Resources.Load<SkeletonDataAsset>(@"Animation/Bubbles/bomb/bomb_SkeletonData");
            _bombEffect.loop = false;
            _bombEffect.Initialize(true);
            _bombEffect.AnimationName = "animation";
            _bombEffect.gameObject.SetActive(false);

            _lightningEffect = new GameObject("Lightning Effect").AddComponent<SkeletonAnimation>();
            _lightningEffect.skeletonDataAsset = Resources.Load<SkeletonDataAsset>(@"Animation/Bubbles/lightning/skeleton_SkeletonData");
            _lightningEffect.loop = false;
            _lightningEffect.Initialize(true);
            _lightningEffect.AnimationName = "animation";
            _lightningEffect.gameObject.SetActive(false);
            _lightningEffect.gameObject.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

            _rainbowEffect = new GameObject("Rainbow Effect").AddComponent<SkeletonAnimation>();
            _rainbowEffect.skeletonDataAsset = Resources.Load<SkeletonDataAsset>(@"Animation/Bubbles/rainbow/rainbow_SkeletonData");
            _rainbowEffect.loop = false;
            _rainbowEffect.Initialize(true);
            _rainbowEffect.AnimationName = "animation";
            _rainbowEffect.gameObject.SetActive(false);
            _rainbowEffect.gameObject.transform.localScale = new Vector3(2f, 2f, 2f);
        }

		/// <summary>
		/// The effect appears at the ball's position, except lightning, which is centred
		/// horizontally on the board at centerPoint. The sound plays only when an effect was
		/// chosen.
		/// </summary>
		public void playBallEffect(Ball ball, BallFX fx)
        {
            SkeletonAnimation effect = null;
            string ourSound = string.Empty;

            Vector3 where = ball.transform.position;

            switch (fx)
            {
                case BallFX.BOMB:
                    effect = _bombEffect;
                    ourSound = "bomb_explosion_06";
                    break;
                case BallFX.LIGHTNING:
                    effect = _lightningEffect;
                    ourSound = "lightning_bubble";
                    where.x = centerPoint;
                    break;
                case BallFX.RAINBOW:
                    effect = _rainbowEffect;
                    ourSound = "rainbow_bubble";
                    break;
            }

            if (effect != null)
            {
                where.z = -2;

                effect.transform.position = where;
                // Restarting track 0 replays the animation from the start even if the object is
                // already active from an earlier call.
                effect.state.SetAnimation(0, "animation", false);
                effect.gameObject.SetActive(true);

                if (!string.IsNullOrEmpty(ourSound))
                {
                    world.playSound(ourSound, 1f);
                }
            }
        }

		#endregion
	}
}
