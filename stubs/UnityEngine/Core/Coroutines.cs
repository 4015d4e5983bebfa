// Stand-in for the Unity engine (UnityEngine): the coroutine scheduler of the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Coroutines
	{
		static readonly List<Coroutine> s_All = new List<Coroutine>();
		static long s_Tick;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
				return null;
			if (owner.m_Destroyed || !owner.gameObject.activeInHierarchy || owner.gameObject.m_IsAsset) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
			s_All.Add(co);
			Step(co);
			return co;
		}

		// runs the routine up to its next yield and records what it waits for
		static void Step(Coroutine co)
		{
			while (true) {
				if (co.m_Stopped || co.m_Done)
					return;
				co.m_Wait = Coroutine.Wait.None;
				bool more;
				try {
					more = co.m_Routine.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					more = false;
				}
				if (co.m_Stopped)
					return;
				if (!more) {
					Finish(co);
					return;
				}
				if (!Classify(co, co.m_Routine.Current))
					return;
			}
		}

		// true: go on at once
		static bool Classify(Coroutine co, object y)
		{
			if (y is WaitForSeconds) {
				co.m_Wait = Coroutine.Wait.Seconds;
				co.m_WaitUntil = Time.s_Time + ((WaitForSeconds)y).m_Seconds;
				co.m_WaitFrame = Time.frameCount;
				return false;
			}
			if (y is WaitForEndOfFrame) {
				co.m_Wait = Coroutine.Wait.EndOfFrame;
				co.m_WaitTick = s_Tick;
				return false;
			}
			if (y is WaitForFixedUpdate) {
				co.m_Wait = Coroutine.Wait.FixedUpdate;
				co.m_WaitTick = s_Tick;
				return false;
			}
			if (y is Coroutine) {
				Coroutine other = (Coroutine)y;
				if (other.m_Done || other == co)
					return true;
				co.m_Wait = Coroutine.Wait.Other;
				other.m_Waiters.Add(co);
				return false;
			}
			if (y is IEnumerator) {
				// a nested routine runs as a coroutine of the same script; this one waits for its end
				Coroutine child = new Coroutine { m_Owner = co.m_Owner, m_Routine = (IEnumerator)y };
				s_All.Add(child);
				Step(child);
				if (child.m_Done)
					return true;
				co.m_Wait = Coroutine.Wait.Other;
				child.m_Waiters.Add(co);
				return false;
			}
			// null or anything else: the next frame
			co.m_Wait = Coroutine.Wait.NextFrame;
			co.m_WaitFrame = Time.frameCount;
			return false;
		}

		static void Finish(Coroutine co)
		{
			co.m_Done = true;
			s_All.Remove(co);
			Coroutine[] waiters = co.m_Waiters.ToArray();
			co.m_Waiters.Clear();
			foreach (Coroutine w in waiters)
				if (!w.m_Stopped && !w.m_Done && w.m_Wait == Coroutine.Wait.Other)
					Step(w);
		}

		static bool OwnerGone(Coroutine co)
		{
			MonoBehaviour o = co.m_Owner;
			return o.m_Destroyed || !o.gameObject.activeInHierarchy;
		}

		static void Run(Func<Coroutine, bool> due)
		{
			foreach (Coroutine co in s_All.ToArray()) {
				if (co.m_Stopped || co.m_Done)
					continue;
				if (OwnerGone(co)) {
					Stop(co);
					continue;
				}
				if (due(co))
					Step(co);
			}
		}

		/// <summary>After Update: yield null and WaitForSeconds (from an earlier frame).</summary>
		internal static void RunNormal()
		{
			s_Tick++;
			int frame = Time.frameCount;
			Run(co => co.m_WaitFrame < frame
				&& (co.m_Wait == Coroutine.Wait.NextFrame
					|| (co.m_Wait == Coroutine.Wait.Seconds && Time.s_Time + 1e-9 >= co.m_WaitUntil)));
		}

		internal static void RunEndOfFrame()
		{
			long tick = ++s_Tick;
			Run(co => co.m_Wait == Coroutine.Wait.EndOfFrame && co.m_WaitTick < tick);
		}

		internal static void RunFixed()
		{
			long tick = ++s_Tick;
			Run(co => co.m_Wait == Coroutine.Wait.FixedUpdate && co.m_WaitTick < tick);
		}

		static void Stop(Coroutine co)
		{
			co.m_Stopped = true;
			s_All.Remove(co);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine co in s_All.ToArray())
				if (co.m_Owner == (object)owner)
					Stop(co);
		}

		internal static void Clear()
		{
			foreach (Coroutine co in s_All)
				co.m_Stopped = true;
			s_All.Clear();
		}
	}

	internal static class Invokes
	{
		class Entry { public MonoBehaviour owner; public string name; public double time; public float rate; public bool cancelled; }
		static readonly List<Entry> s_List = new List<Entry>();

		internal static void Add(MonoBehaviour owner, string name, float delay, float rate)
		{
			if (!Messages.Has(owner, name)) {
				Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + name + " couldn't be called.");
				return;
			}
			s_List.Add(new Entry { owner = owner, name = name, time = Time.s_Time + Math.Max(0f, delay), rate = rate });
		}

		/// <summary>Calls the invokes that are due (before Update, once per frame each).</summary>
		internal static void Run()
		{
			foreach (Entry e in s_List.ToArray()) {
				if (e.cancelled)
					continue;
				if (e.owner.m_Destroyed) {
					e.cancelled = true;
					continue;
				}
				if (e.time > Time.s_Time + 1e-9)
					continue;
				if (e.rate > 0f)
					e.time += e.rate;
				else
					e.cancelled = true;
				Messages.CallByName(e.owner, e.name, null, false);
			}
			s_List.RemoveAll(e => e.cancelled);
		}

		internal static void Cancel(MonoBehaviour owner, string name)
		{
			foreach (Entry e in s_List)
				if (e.owner == (object)owner && (name == null || e.name == name))
					e.cancelled = true;
		}

		internal static void Clear() { s_List.Clear(); }
	}
}
