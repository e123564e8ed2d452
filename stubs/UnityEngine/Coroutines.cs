// Stand-in for Unity's coroutine scheduler and its yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour mOwner;
		internal IEnumerator mRoot;
		internal readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
		internal object mWaitingOn;
		internal float mWaitUntil;
		internal bool mRealtime;
		internal bool mDone;
		internal Coroutines.Phase mPhase = Coroutines.Phase.Update;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float mSeconds;
		public WaitForSeconds(float seconds) { mSeconds = seconds; }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float mUntil;
		public WaitForSecondsRealtime(float time) { mUntil = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup + 1e-5f < mUntil; } }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	internal static class Coroutines
	{
		public enum Phase { Update, FixedUpdate, EndOfFrame }

		static readonly List<Coroutine> sAll = new List<Coroutine>();

		public static void Clear() { sAll.Clear(); }

		public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { mOwner = owner, mRoot = routine };
			c.mStack.Push(routine);
			sAll.Add(c);
			Advance(c);
			return c;
		}

		public static void Stop(MonoBehaviour owner, Coroutine handle, IEnumerator routine)
		{
			foreach (Coroutine c in sAll.ToList())
			{
				if (c.mOwner != (object)owner) continue;
				if ((handle != null && c == handle) || (routine != null && c.mRoot == routine))
					Finish(c);
			}
		}

		public static void StopAll(MonoBehaviour owner)
		{
			if (ReferenceEquals(owner, null)) return;
			foreach (Coroutine c in sAll.ToList()) if (c.mOwner == (object)owner) Finish(c);
		}

		static void Finish(Coroutine c)
		{
			c.mDone = true;
			sAll.Remove(c);
		}

		public static void Step(Phase phase)
		{
			foreach (Coroutine c in sAll.ToList())
			{
				if (c.mDone || c.mPhase != phase) continue;
				if (!Object.Alive(c.mOwner)) { Finish(c); continue; }
				if (!Ready(c)) continue;
				Advance(c);
			}
		}

		static bool Ready(Coroutine c)
		{
			object w = c.mWaitingOn;
			if (w == null) return true;
			if (w is WaitForSeconds) return (c.mRealtime ? Time.realtimeSinceStartup : Time.time) + 1e-5f >= c.mWaitUntil;
			if (w is Coroutine inner) return inner.mDone;
			if (w is WWW www) { www.WaitDone(); return true; }
			return true;
		}

		/// <summary>Runs the coroutine to its next yield.</summary>
		static void Advance(Coroutine c)
		{
			c.mWaitingOn = null;
			c.mPhase = Phase.Update;
			while (c.mStack.Count > 0)
			{
				IEnumerator top = c.mStack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e, c.mOwner);
					Finish(c);
					return;
				}
				if (c.mDone) return;
				if (!more)
				{
					c.mStack.Pop();
					continue;
				}
				object y = top.Current;
				switch (y)
				{
					case null:
						return;
					case WaitForSeconds wfs:
						c.mWaitingOn = wfs;
						c.mRealtime = false;
						c.mWaitUntil = Time.time + wfs.mSeconds;
						return;
					// Resumes in the EndOfFrame step that Engine.Frame runs right after
					// LateUpdate; this stub renders nothing, whereas Unity resumes such a
					// coroutine only after cameras and GUI have rendered the frame.
					case WaitForEndOfFrame _:
						c.mPhase = Phase.EndOfFrame;
						return;
					case WaitForFixedUpdate _:
						c.mPhase = Phase.FixedUpdate;
						return;
					case Coroutine inner:
						if (!inner.mDone) c.mWaitingOn = inner;
						return;
					case WWW www:
						c.mWaitingOn = www;
						return;
					case CustomYieldInstruction custom:
						if (!custom.keepWaiting) continue;
						c.mStack.Push(custom);
						return;
					case IEnumerator nested:
						c.mStack.Push(nested);
						continue;
					default:
						return;
				}
			}
			Finish(c);
		}
	}
}
