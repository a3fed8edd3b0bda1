using System.Linq;
using UnityEngine;
using DG.Tweening;
using library.render;
using bubbleraider.level.objects;

namespace bubbleraider.level
{
	/// <summary>
	/// Plays one board, on the scene's "GameWorld" object: lays the board out through its
	/// GameDisplayContainer, keeps the loaded and the spare ball, flies a fired ball until it meets
	/// a board ball or the top wall and snaps it into its cell. The scene sets level, zone, theme
	/// and game type.
	/// </summary>
	public class GameWorld : MonoBehaviour
	{
		public enum GameState
		{
			WAITING,
			AIMING,
			FIRING,
			OUTRO
		}

		public enum GameType
		{
			CAMPAIGN,
			TIMEATTACK,
			BATTLE
		}

		public int level;
		public int zone;
		public string theme = string.Empty;
		public GameType gameType = GameType.CAMPAIGN;

		public GameState gameplayState = GameState.WAITING;
		public int panicCount = 0;

		private const float BALL_TWEEN_TIME = 0.2f;
		private const float CONTAINER_TWEEN_TIME = 0.5f;

		private GameDisplayContainer display;
		private SpriteCollection ballSprites;
		private bool laidOut = false;
		private Ball loadedBall;
		private Ball spareBall;
		private Ball flyingBall;
		private Tweener ballTween;

		void Start()
		{
			display = new GameDisplayContainer(this);
			display.setCenterPoint(Camera.main.transform.position.x);
			display.setWidth(display.PLAY_AREA_WIDTH);
			display.setGameType(gameType);
			display.setZone(zone);
			display.setLevel(level);
			display.setTheme(theme);

			// From zone 30 the sprites come from the level's bundle, so the board waits for BAM.
			if (zone >= 30)
			{
				BAM.Instance.queueLevel(level);
			}
		}

		void Update()
		{
			if (!laidOut)
			{
				if (zone < 30 || BAM.Instance.IsLevelDataLoaded)
				{
					layOut();
				}
				return;
			}

			if (flyingBall == null || CheckIfPaused())
				return;

			// The ball turns back off the side walls; ball centres stay inside the outer columns.
			if (flyingBall.x < display.containerLeftPosition())
			{
				flyingBall.dx = Mathf.Abs(flyingBall.dx);
			}
			else if (flyingBall.x > display.containerRightPosition() - display.BALL_SIZE)
			{
				flyingBall.dx = -Mathf.Abs(flyingBall.dx);
			}

			if (flyingBall.y >= display.getYlocation(0) || touchesBoard(flyingBall))
			{
				land(flyingBall);
			}
		}

		private void layOut()
		{
			display.init();

			ballSprites = new SpriteCollection("Textures/bubbles", null, null);
			if (zone >= 30 && BAM.Instance.getLevelBubbles() != null)
			{
				ballSprites.modSprites(BAM.Instance.getLevelBubbles());
			}

			refreshLoadingBall(true);
			laidOut = true;
			setGameplayState(GameState.AIMING);
		}

		/// <summary>
		/// A plain colour ball with a "graphic" child holding its sprite renderer and animator.
		/// </summary>
		private Ball makeBall(Vector3 position)
		{
			GameObject ballObject = new GameObject("Ball");
			ballObject.AddComponent<SpriteRenderer>();
			GameObject graphic = new GameObject("graphic");
			graphic.transform.SetParent(ballObject.transform);
			graphic.AddComponent<SpriteRenderer>();
			graphic.AddComponent<Animator>();
			ballObject.transform.position = position;

			Ball ball = ballObject.AddComponent<Ball>();
			ball.type = (Ball.BallType)Random.Range((int)Ball.BallType.RED, (int)Ball.BallType.VIOLET + 1);
			ball.theme = theme;
			ball.setSpriteCollection(ballSprites);
			ball.init(this);
			return ball;
		}

		private Vector3 gunPosition()
		{
			return new Vector3(display.ballOriginX(), display.ballOriginY(), -0.3f);
		}

		private Vector3 bagPosition()
		{
			Vector3 bag = display.ballbag.transform.position;
			return new Vector3(bag.x, bag.y, -0.3f);
		}

		/// <summary>
		/// The spare ball becomes the loaded ball at the gun, moved there at once or tweened, and a
		/// new spare ball is made in the bag.
		/// </summary>
		public void refreshLoadingBall(bool instant)
		{
			if (spareBall == null)
			{
				spareBall = makeBall(bagPosition());
			}

			loadedBall = spareBall;
			if (instant)
			{
				loadedBall.transform.position = gunPosition();
			}
			else
			{
				ballTween = loadedBall.transform.DOMove(gunPosition(), BALL_TWEEN_TIME);
			}

			spareBall = makeBall(bagPosition());
		}

		public void swapBallTweens()
		{
			if (gameplayState != GameState.AIMING || loadedBall == null || spareBall == null)
				return;

			Ball ball = loadedBall;
			loadedBall = spareBall;
			spareBall = ball;

			ballTween = loadedBall.transform.DOMove(gunPosition(), BALL_TWEEN_TIME);
			spareBall.transform.DOMove(bagPosition(), BALL_TWEEN_TIME);
		}

		/// <summary>
		/// Sends the loaded ball along the cannon's angle: 90 is straight up, above 90 to the
		/// right, held between 15 and 165 like the barrel. Nothing is fired outside AIMING or while
		/// the ball is still moving to the gun. The flag is not read: every control fires the same.
		/// </summary>
		public void fire(float angle, bool fromInventory)
		{
			if (gameplayState != GameState.AIMING || loadedBall == null)
				return;
			if (ballTween != null && !ballTween.IsComplete())
				return;

			if (angle < -90)
			{
				angle = 165;
			}
			angle = Mathf.Clamp(angle, 15, 165);

			float radians = (angle - 90) * Mathf.Deg2Rad;
			flyingBall = loadedBall;
			loadedBall = null;
			flyingBall.dx = Mathf.Sin(radians);
			flyingBall.dy = Mathf.Cos(radians);
			flyingBall.setState(Ball.BallState.MOVING);

			setGameplayState(GameState.FIRING);
			playSound("shoot", 1f);
		}

		private void land(Ball ball)
		{
			flyingBall = null;
			ball.dx = 0;
			ball.dy = 0;
			display.snapToGrid(ball);
			display.setCharacterState(GameDisplayContainer.CHAR_STATE.PASSING);
		}

		/// <summary>
		/// The balls standing on the board: every stopped ball but the loaded, spare and flying ones.
		/// </summary>
		private Ball[] boardBalls()
		{
			return FindObjectsOfType<Ball>().Where(b => b != loadedBall && b != spareBall && b != flyingBall && b.getState() == Ball.BallState.STOPPED).ToArray();
		}

		private bool touchesBoard(Ball ball)
		{
			float reach = display.BALL_SIZE * 2;
			return boardBalls().Any(b => (new Vector2(b.x, b.y) - new Vector2(ball.x, ball.y)).magnitude < reach);
		}

		private float lowestBallY()
		{
			Ball[] balls = boardBalls();
			return balls.Length == 0 ? float.MaxValue : balls.Min(b => b.y);
		}

		public void setGameplayState(GameState state)
		{
			gameplayState = state;
		}

		/// <summary>
		/// Moves the side walls and the top wall from where init put them, above the screen, down
		/// to the top of the board.
		/// </summary>
		public void tweenInContainers(float baseline)
		{
			float top = display.topWall;
			display.containerLeft.transform.DOMove(new Vector3(display.containerLeftPosition(), top, 0), CONTAINER_TWEEN_TIME);
			display.containerRight.transform.DOMove(new Vector3(display.containerRightPosition(), top, 0), CONTAINER_TWEEN_TIME);
			Vector3 topWall = display.containerTop.transform.position;
			display.containerTop.transform.DOMove(new Vector3(topWall.x, top, topWall.z), CONTAINER_TWEEN_TIME);
		}

		public bool charFeared()
		{
			return lowestBallY() <= display.FEAR_LINE;
		}

		public bool triggerFailLine()
		{
			return lowestBallY() <= display.FAIL_LINE;
		}

		public bool isTimeAttack()
		{
			return gameType == GameType.TIMEATTACK;
		}

		public bool isBattle()
		{
			return gameType == GameType.BATTLE;
		}

		/// <summary>
		/// The Facebook overlay pauses the game by setting the time scale to 0.
		/// </summary>
		public bool CheckIfPaused()
		{
			return Time.timeScale == 0;
		}

		/// <summary>
		/// True until the board is laid out.
		/// </summary>
		public bool isMaskDisplayed()
		{
			return !laidOut;
		}

		public void playSound(string name, float volume)
		{
			Sfx sfx = FindObjectOfType<Sfx>();
			if (sfx != null)
			{
				sfx.playFile(name, volume);
			}
		}
	}
}
