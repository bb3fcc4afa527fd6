using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AssemblyCSharp
{
	/// <summary>
	/// Runs at most maxActive coroutines at once through the starter. The others wait, first in
	/// first out, and start as running ones end.
	/// </summary>
	public class CoroutineQueue
	{
		private readonly int maxActive;
		private readonly Func<IEnumerator, Coroutine> coroutineStarter;
		private readonly Queue<IEnumerator> queue;
		private int numActive;

		public CoroutineQueue(int maxActive, Func<IEnumerator, Coroutine> coroutineStarter)
		{
			this.maxActive = maxActive;
			this.coroutineStarter = coroutineStarter;
			this.queue = new Queue<IEnumerator>();
			this.numActive = 0;
		}

		//run és fals només per a un jugador sense id (no registrat): llavors no s'executa
		public void Run(IEnumerator coroutine, bool run)
		{
			if (!run) {
				return;
			}
			if (numActive < maxActive) {
				coroutineStarter(CoroutineRunner(coroutine));
			} else {
				queue.Enqueue(coroutine);
			}
		}

		private IEnumerator CoroutineRunner(IEnumerator coroutine)
		{
			numActive++;
			try {
				while (coroutine.MoveNext()) {
					yield return coroutine.Current;
				}
			} finally {
				numActive--;
				if (queue.Count > 0) {
					coroutineStarter(CoroutineRunner(queue.Dequeue()));
				}
			}
		}
	}
}
