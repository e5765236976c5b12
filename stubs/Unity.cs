// Stand-in for the Unity engine, with a clock that the host side moves on to run coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        public void StartCoroutine(IEnumerator routine) => EngineClock.Resume(routine);
    }

    public class WaitForSeconds(float seconds)
    {
        internal float Seconds => seconds;
    }

    public static class EngineClock
    {
        private static float now;
        private static readonly List<(float At, IEnumerator Routine)> waiting = new();

        // Moves time on by one frame and resumes each coroutine whose wait is over.
        public static void Advance(float step)
        {
            now += step;
            var due = waiting.FindAll(w => w.At <= now);
            waiting.RemoveAll(due.Contains);
            due.ForEach(w => Resume(w.Routine));
        }

        internal static void Resume(IEnumerator routine)
        {
            if (routine.MoveNext())
                waiting.Add((now + (routine.Current is WaitForSeconds wait ? wait.Seconds : 0f), routine));
        }
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public static class Random
    {
        public static float value => (float)System.Random.Shared.NextDouble();
        public static int Range(int min, int max) => System.Random.Shared.Next(min, max);
    }

    public struct Color
    {
        public static readonly Color white, green;
    }
}
