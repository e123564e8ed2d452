// Stand-in for the touch gestures plugin (HedgehogTeam.EasyTouch and its ETCTouchPad): reads Input touches and reports swipes.
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
	public class Gesture
	{
		public Vector2 startPosition;
		public float swipeLength;
		public EasyTouch.SwipeDirection swipe;
	}

	/// <summary>Lives in the scene; each frame it follows the first touch and, when a fast swipe lifts, raises On_SwipeEnd.</summary>
	public class EasyTouch : MonoBehaviour
	{
		public enum SwipeDirection { None, Left, Right, Up, Down, UpLeft, UpRight, DownLeft, DownRight }

		public delegate void SwipeEndHandler(Gesture gesture);

		public static event SwipeEndHandler On_SwipeEnd;

		/// <summary>A touch is a swipe when it travels at least this many pixels ...</summary>
		public float minSwipeLength = 20f;
		/// <summary>... within this many seconds; a slower drag is no swipe.</summary>
		public float maxSwipeTime = 0.5f;

		Vector2 mStart;
		float mStartTime;
		bool mDown;

		void Update()
		{
			if (Input.touchCount == 0)
				return;
			Touch touch = Input.GetTouch(0);
			if (touch.phase == TouchPhase.Began)
			{
				mDown = true;
				mStart = touch.position;
				mStartTime = Time.realtimeSinceStartup;
			}
			else if (mDown && (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled))
			{
				mDown = false;
				Vector2 move = touch.position - mStart;
				if (move.magnitude >= minSwipeLength && Time.realtimeSinceStartup - mStartTime <= maxSwipeTime && On_SwipeEnd != null)
					On_SwipeEnd(new Gesture { startPosition = mStart, swipeLength = move.magnitude, swipe = Direction(move) });
			}
		}

		/// <summary>The nearest of eight directions (45-degree sectors), screen y pointing up.</summary>
		static SwipeDirection Direction(Vector2 move)
		{
			int sector = Mathf.RoundToInt(Mathf.Atan2(move.y, move.x) * Mathf.Rad2Deg / 45f);
			switch ((sector + 8) % 8)
			{
				case 0: return SwipeDirection.Right;
				case 1: return SwipeDirection.UpRight;
				case 2: return SwipeDirection.Up;
				case 3: return SwipeDirection.UpLeft;
				case 4: return SwipeDirection.Left;
				case 5: return SwipeDirection.DownLeft;
				case 6: return SwipeDirection.Down;
				default: return SwipeDirection.DownRight;
			}
		}
	}
}

/// <summary>The on-screen touch pad: the windows hide it while they are open.</summary>
public class ETCTouchPad : MonoBehaviour
{
	public bool visible = true;
}
