/*
 * Adds an Invoke extension that runs an Action after a delay in seconds, through a coroutine
 * started on the given MonoBehaviour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class lib
{
   public static void Invoke(this MonoBehaviour mb, System.Action f, float delay)
   {
      mb.StartCoroutine(InvokeRoutine(f, delay));
   }

   private static IEnumerator InvokeRoutine(System.Action f, float delay)
   {
      yield return new WaitForSeconds(delay);
      f();
   }
}
