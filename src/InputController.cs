/*
 * Polls Rewired in the editor and Unity touches on devices once per frame, and exposes the result
 * as per-frame flags and positions through read-only properties and static events. Update resets
 * the touch info, then runs CheckHolding for the aim drag, CheckPressingLeftOrRight for the left
 * and right halves, and checkPressingOther for button events, in that order. Afterwards, a touch
 * over UI clears some flags again, and so does any battle state other than active, unpaused,
 * non-cinematic stage play.
 */
using UnityEngine;
using System.Collections;

public class InputController : SingleInstance<InputController>
{
	private bool isOverUIObject;

	/// <summary>
	/// CheckHolding rewrites these each frame: Down and Up are true only on the frame a press
	/// starts or ends, and Holding stays true while the press lasts.
	/// </summary>
	private bool isHolding;
	private bool isHoldingDown;
	private bool isHoldingUp;
	/// <summary>
	/// In editor joystick mode these hold the clamped stick offset from shootingX and shootingY;
	/// with mouse or touch they are screen pixels.
	/// </summary>
	private Vector3 holdPosition;
	/// <summary>
	/// Update copies holdPosition here on the frame isHoldingDown is set, so it marks where the
	/// current drag started.
	/// </summary>
	private Vector3 beginPosition;
	private Vector3 releasePosition;

	private Vector3 pressPosition;
	/// <summary>
	/// Set by CheckPressingLeftOrRight from the FlipperLeft and FlipperRight buttons in the editor,
	/// or on devices from touches in the left or right half of the screen.
	/// </summary>
	private bool isPressingLeft;
	private bool isPressingLeftDown;
	private bool isPressingLeftUp;
	private bool isPressingRight;
	private bool isPressingRightDown;
	private bool isPressingRightUp;

	private TouchPhase curTouchPhase;
	private Vector2 curPressingPosition;
	private int curTouchID;

	/// <summary>
	/// Fraction of screen height; a touch must be above Screen.height * yTouchBlack to count as
	/// left or right, so at 0 only touches on the bottom row are excluded.
	/// </summary>
	private float yTouchBlack;
	/// <summary>
	/// When false, Update clears the press and hold flags and returns before any check, so no
	/// events are raised that frame.
	/// </summary>
	public bool canInput = true;
	private bool inCinematic;
	private bool inTutorial;
	private bool inPause;
	private bool inScreenMask;

	private Rewired.Player rewiredPlayer;
	/// <summary>
	/// Joystick aim offset: reset to 0 on Trigger down, moved by the stick while held, and clamped
	/// to -200..200 on X and -200..0 on Y.
	/// </summary>
	private float shootingX, shootingY;
	private float controllerX, controllerY;

	public delegate void PlayerInputEvent(Vector2 position, int touchID, TouchPhase phase);
	/// <summary>
	/// Raised once per touch per frame on devices, or once per frame from the editor pointer,
	/// before the UI and battle-state checks run.
	/// </summary>
	public static event PlayerInputEvent OnPressScreen;

	public delegate void ButtonRetrieveBall();
	public delegate void ButtonSkillInput();
	public delegate void ButtonSwapHero (int index) ;

	/// <summary>
	/// Raised by checkPressingOther on the frame the matching button goes down; swap-hero passes
	/// index 0, 1 or 2.
	/// </summary>
	public static event ButtonRetrieveBall onRetrieveBallInput; 
	public static event ButtonSkillInput onSkillInput;
	public static event ButtonSwapHero onSwapHeroInput;

	public bool IsHolding
	{
		get 
		{
			return isHolding;
		}
	}

	public bool IsHoldingDown
	{
		get 
		{
			return isHoldingDown;
		}
	}

	public bool IsHoldingUp
	{
		get 
		{
			return isHoldingUp;
		}
	}

	public Vector3 HoldPosition
	{
		get 
		{
			return holdPosition;
		}
	}

	public Vector3 BeginPosition
	{
		get 
		{
			return beginPosition;
		}
	}

	public Vector3 PressPosition
	{
		get 
		{
			return pressPosition;
		}
	}

	public Vector3 ReleasePosition
	{
		get 
		{
			return releasePosition;
		}
	}

	public bool IsPressingLeft
	{
		get 
		{
			return isPressingLeft;
		}
	}

	public bool IsPressingLeftDown
	{
		get 
		{
			return isPressingLeftDown;
		}
	}

	public bool IsPressingLeftUp
	{
		get 
		{
			return isPressingLeftUp;
		}
	}

	public bool IsPressingRight
	{
		get 
		{
			return isPressingRight;
		}
	}

	public bool IsPressingRightDown
	{
		get 
		{
			return isPressingRightDown;
		}
	}

	public bool IsPressingRightUp
	{
		get 
		{
			return isPressingRightUp;
		}
	}

	public TouchPhase CurTouchPhase
	{
		get 
		{
			return curTouchPhase;
		}
	}

	public Vector2 CurPressingPosition
	{
		get 
		{
			return curPressingPosition;
		}
	}

	public int CurrentTouchID
	{
		get
		{
			return curTouchID;
		}
	}

	/// <summary>
	/// Starts as Custom, so in the editor the mouse branch runs only after the mouse first drives
	/// Trigger; it then stays Mouse until a joystick takes over.
	/// </summary>
	private Rewired.ControllerType lastKnownInput = Rewired.ControllerType.Custom;
	public Rewired.ControllerType LastKnownInput
	{
		get
		{
			return lastKnownInput;
		}
	}

	public float YTouchBlack
	{
		get
		{
			return yTouchBlack;
		}
	}

	void Awake ()
	{
		rewiredPlayer = Rewired.ReInput.players.GetPlayer(0);
	}

	void Update ()
	{
		curTouchID = 0;
		curTouchPhase = TouchPhase.Canceled;

		if (canInput == false)
		{
			isPressingLeft = false;
			isPressingRight = false;
			isPressingLeftDown = false;
			isPressingRightDown = false;
			isPressingLeftUp = false;
			isPressingRightUp = false;

			isHolding = false;
			isHoldingDown = false;
			isHoldingUp = false;

			return;
		}
		CheckHolding ();

		if (isHoldingDown)
		{
			beginPosition = holdPosition;
		}

		CheckPressingLeftOrRight ();
		checkPressingOther();

		// A touch over UI cancels left and right presses and their down flags; the up flags are
		// kept, so a release is still reported.
		if (InputController.IsTouchOverUI() == true)
		{
			isPressingLeft = false;
			isPressingLeftDown = false;
			isPressingRight = false;
			isPressingRightDown = false;
		}

		// Outside active stage play the press and hold flags are cleared again, but the left and
		// right up flags and any events already raised this frame stand.
		if (SingleInstance<BattleController>.Instance.InCinematic || SingleInstance<BattleController>.Instance.GamePaused ||
			SingleInstance<BattleController>.Instance.CurrentBattleState != BattleController.State.inStage)
		{
			isPressingLeft = false;
			isPressingLeftDown = false;
			isPressingRight = false;
			isPressingRightDown = false;

			isHolding = false;
			isHoldingDown = false;
			isHoldingUp = false;

			return;
		}
	}

	/// <summary>
	/// In the editor only the mouse pointer is tested; on devices each touch is tested by fingerId,
	/// and the first one found over UI returns true.
	/// </summary>
	public static bool IsTouchOverUI()
	{
		if (Application.isEditor)
		{
			if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject()) //Mouse over UI element
			{
				return true;
			}
		}
		else if (Input.touchCount > 0)
		{
			for (int i = 0; i < Input.touchCount; i++)
			{
				if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(Input.GetTouch(i).fingerId))
				{
					return true;
				}
			}
		}

		return false;
	}

	private void CheckHolding()
	{
		// Always true, so each |= below simply sets its flag.
		bool controllerCheck = true;

		isHoldingDown = false;
		isHolding = false;
		isHoldingUp = false;

		if (Application.isEditor)
		{
			// Joystick mode is picked when any of these three actions currently comes from a
			// joystick.
			if (rewiredPlayer.IsCurrentInputSource("Trigger", Rewired.ControllerType.Joystick) || 
				rewiredPlayer.IsCurrentInputSource("Move Horizontal", Rewired.ControllerType.Joystick) || 
				rewiredPlayer.IsCurrentInputSource("Move Vertical", Rewired.ControllerType.Joystick))
			{
				lastKnownInput = Rewired.ControllerType.Joystick;

				if (rewiredPlayer.GetButtonDown("Trigger")) 
				{
					isHoldingDown |= controllerCheck;
					shootingX = 0;
					shootingY = 0;
					StartCoroutine(controllerPullToMax());
				}
				if (rewiredPlayer.GetButton("Trigger"))
				{
					isHolding |= controllerCheck;

					// Full tilt adds 5 units per frame, then the clamp applies; Y can only go
					// below 0, so the aim is pulled downward.
					shootingX += rewiredPlayer.GetAxis ("Move Horizontal")*5;
					shootingY += rewiredPlayer.GetAxis ("Move Vertical")*5;
					shootingX = Mathf.Clamp (shootingX, -200, 200);
					shootingY = Mathf.Clamp (shootingY, -200, 0);
					holdPosition = new Vector3(shootingX, shootingY, 0);
				}
				if (rewiredPlayer.GetButtonUp("Trigger"))
				{
					isHoldingUp |= controllerCheck;

					releasePosition = new Vector3(shootingX, shootingY, 0);
				}
			}
			else if (rewiredPlayer.IsCurrentInputSource("Trigger", Rewired.ControllerType.Mouse) || lastKnownInput == Rewired.ControllerType.Mouse)
			{
				lastKnownInput = Rewired.ControllerType.Mouse;

				if (rewiredPlayer.GetButtonDown("Trigger"))
				{
					isHoldingDown |= controllerCheck;
				}
				if (rewiredPlayer.GetButton("Trigger"))
				{
					isHolding |= controllerCheck;
					holdPosition = Input.mousePosition;
				}
				if (rewiredPlayer.GetButtonUp("Trigger"))
				{
					isHoldingUp |= controllerCheck;
					releasePosition = Input.mousePosition;
				}
			}
		}
		else if (Input.touchCount >= 1)
		{
			TouchPhase phase = Input.GetTouch(0).phase;

			if (phase == TouchPhase.Began)
			{
				isHoldingDown |= controllerCheck;
			}

			if (phase == TouchPhase.Moved || phase == TouchPhase.Stationary || phase == TouchPhase.Began)
			{
				isHolding |= controllerCheck;
				holdPosition = Input.GetTouch(0).position;
			}

			if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled)
			{
				isHoldingUp |= controllerCheck;
				releasePosition = Input.GetTouch(0).position;
			}
		}

		// Only the start of a hold is blocked over UI; an ongoing hold and its release still
		// report.
		if (IsTouchOverUI() == true)
		{
			isHoldingDown = false;
		}
	}



	/// <summary>
	/// Lowers shootingY by 800 units per second of unscaled time for one second, so it also runs
	/// while time is paused; at that rate the -200 clamp is reached after 0.25 s.
	/// </summary>
	IEnumerator controllerPullToMax()
	{
		float timer = 1;
		while (timer > 0)
		{
			shootingY -= 800 * Time.unscaledDeltaTime;
			timer -= Time.unscaledDeltaTime;
			yield return null;
		}

	}
		
	/// <summary>
	/// Runs before Update's UI and battle-state checks, so these events also fire while paused or
	/// in a cinematic.
	/// </summary>
	void checkPressingOther()
	{
		if (rewiredPlayer.GetButtonDown("Reload") && onRetrieveBallInput != null) 
		{
			onRetrieveBallInput ();
		}

		if (rewiredPlayer.GetButtonDown("Skill") && onSkillInput != null) 
		{
			onSkillInput ();
		}

		if (rewiredPlayer.GetButtonDown("Hero_Choose1") && onSwapHeroInput != null) 
		{
			onSwapHeroInput (0);
		}

		if (rewiredPlayer.GetButtonDown("Hero_Choose2") && onSwapHeroInput != null) 
		{
			onSwapHeroInput (1);
		}

		if (rewiredPlayer.GetButtonDown("Hero_Choose3") && onSwapHeroInput != null) 
		{
			onSwapHeroInput (2);
		}
	}

	void CheckPressingLeftOrRight()
	{
		isPressingLeft = false;
		isPressingRight = false;
		isPressingLeftDown = false;
		isPressingRightDown = false;
		isPressingLeftUp = false;
		isPressingRightUp = false;

		if (Application.isEditor) // Just for testing
		{
			isPressingLeft |= rewiredPlayer.GetButton("FlipperLeft");
			isPressingRight |= rewiredPlayer.GetButton("FlipperRight");
			isPressingLeftDown |= rewiredPlayer.GetButtonDown("FlipperLeft");
			isPressingRightDown |= rewiredPlayer.GetButtonDown("FlipperRight");
			isPressingLeftUp |= rewiredPlayer.GetButtonUp("FlipperLeft");
			isPressingRightUp |= rewiredPlayer.GetButtonUp("FlipperRight");

			if (rewiredPlayer.IsCurrentInputSource("Trigger", Rewired.ControllerType.Joystick)|| 
				rewiredPlayer.IsCurrentInputSource("Move Horizontal", Rewired.ControllerType.Joystick) || 
				rewiredPlayer.IsCurrentInputSource("Move Vertical", Rewired.ControllerType.Joystick)) 
			{
				lastKnownInput = Rewired.ControllerType.Joystick;

				// The cursor moves and OnPressScreen fires every frame the stick is the source,
				// with phase Moved even when Trigger is not pressed.
				controllerX +=  rewiredPlayer.GetAxis("Move Horizontal")*5;
				controllerY += rewiredPlayer.GetAxis("Move Vertical")*5;
				curTouchPhase = TouchPhase.Moved;

				if (rewiredPlayer.GetButtonDown ("Trigger")) 
				{
					curTouchPhase = TouchPhase.Began;
					curTouchID = 0;
				}
				else if (rewiredPlayer.GetButton ("Trigger")) {
					curTouchPhase = TouchPhase.Moved;
					curTouchID = 0;
				}
				else if (rewiredPlayer.GetButtonUp ("Trigger")) {
					curTouchPhase = TouchPhase.Ended;
					curTouchID = 0;
				}
				curPressingPosition = new Vector2 (controllerX, controllerY);
				if (OnPressScreen != null) 
				{
					OnPressScreen.Invoke(curPressingPosition, 0, curTouchPhase);
				}
			}
			else if (rewiredPlayer.IsCurrentInputSource("Trigger", Rewired.ControllerType.Mouse) || lastKnownInput == Rewired.ControllerType.Mouse)
			{
				lastKnownInput = Rewired.ControllerType.Mouse;
				if (rewiredPlayer.GetButtonDown("Trigger"))
				{
					curTouchPhase = TouchPhase.Began;
					curPressingPosition = Input.mousePosition;
					curTouchID = 0;

					if (OnPressScreen != null)
					{
						OnPressScreen.Invoke(Input.mousePosition, 0, TouchPhase.Began);
					}
				}
				else if (rewiredPlayer.GetButton("Trigger"))
				{
					curTouchPhase = TouchPhase.Moved;
					curPressingPosition = Input.mousePosition;
					curTouchID = 0;

					if (OnPressScreen != null)
					{
						OnPressScreen.Invoke(Input.mousePosition, 0, TouchPhase.Moved);
					}
				}
				else if (rewiredPlayer.GetButtonUp("Trigger"))
				{
					curTouchPhase = TouchPhase.Ended;
					curPressingPosition = Input.mousePosition;
					curTouchID = 0;

					if (OnPressScreen != null)
					{
						OnPressScreen.Invoke(Input.mousePosition, 0, TouchPhase.Ended);
					}
				}
			}
		}
		else
		{
			for (int i = 0; i < Input.touches.Length; i++) 
			{
				var touch = Input.touches [i];

				// The halves split at integer Screen.width/2, so on a 1080-wide screen x below 540
				// is left; Unity touch y counts from the bottom.
				bool isLeft = touch.position.x < (Screen.width/2) && touch.position.y > Screen.height * yTouchBlack;
				bool isRight = touch.position.x >= (Screen.width/2) && touch.position.y > Screen.height * yTouchBlack;
				// The previous position is position minus deltaPosition, so a finger sliding from
				// x 500 to 600 on a 1080-wide screen sets LeftUp and RightDown in the same frame.
				bool wasLeft = (touch.position - touch.deltaPosition).x < (Screen.width/2) && (touch.position - touch.deltaPosition).y > Screen.height * yTouchBlack;
				bool wasRight = (touch.position - touch.deltaPosition).x >= (Screen.width/2) && (touch.position - touch.deltaPosition).y > Screen.height * yTouchBlack;

				curTouchPhase = touch.phase;
				curPressingPosition = touch.position;
				curTouchID = touch.fingerId;
				if (OnPressScreen != null)
				{
					OnPressScreen.Invoke(touch.position, touch.fingerId, touch.phase);
				}

				// A touch in its Ended or Canceled phase still counts as pressing on that frame.
				isPressingLeft |= isLeft;
				isPressingRight |= isRight;

				isPressingLeftDown |= isLeft && touch.phase == TouchPhase.Began;
				isPressingLeftDown |= isLeft && !wasLeft; //This is here because of an edge case where the user touches and holds his thumb, lifting his index up, touching the other side and letting the hold go while letting the other touch go.

				isPressingRightDown |= isRight && touch.phase == TouchPhase.Began;
				isPressingRightDown |= isRight && !wasRight; //This is here because of an edge case where the user touches and holds his thumb, lifting his index up, touching the other side and letting the hold go while letting the other touch go.

				isPressingLeftUp |= isLeft && (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled);
				isPressingLeftUp |= isLeft ? false : wasLeft; //This is here because of an edge case where the user touches and holds his thumb, lifting his index up, touching the other side and letting the hold go while letting the other touch go.

				isPressingRightUp |= isRight && (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled);
				isPressingRightUp |= isRight ? false : wasRight; //This is here because of an edge case where the user touches and holds his thumb, lifting his index up, touching the other side and letting the hold go while letting the other touch go.
			}
		}
	}

	/// <summary>
	/// Centres the virtual cursor using integer halves; until this is called, controllerX and
	/// controllerY start at 0 and the stick moves them without any clamp.
	/// </summary>
	public void resetControllerXY()
	{
		controllerX = Screen.width / 2;
		controllerY = Screen.height /2;
	}
}
