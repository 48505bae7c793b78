/*
 * Tracks one audio clip load that finishes exactly once, either when the supplied event fires or
 * when FinishWithResult is called, whichever comes first. On finishing it unsubscribes, stores
 * Result, sets Finished and only then raises OnFinished, so handlers can already read the result.
 * Any later completion is ignored.
 */
using System;
using UnityEngine;

namespace ValvaZa.CustomSongs
{
   public class AudioClipLoadOp
   {
      private readonly ActionReference<AudioClipLoadResult> loadFinished;

      public event Action OnFinished;

      public bool Finished { get; private set; }

      public AudioClipLoadResult Result { get; private set; }

      public AudioClipLoadOp(ActionReference<AudioClipLoadResult> loadFinishedEvent)
      {
         this.loadFinished = loadFinishedEvent;
         loadFinishedEvent.Subscribe(new Action<AudioClipLoadResult>(this.NotifyOnFinished));
      }

      public void FinishWithResult(AudioClipLoadResult result)
      {
         this.NotifyOnFinished(result);
      }

      private void NotifyOnFinished(AudioClipLoadResult result)
      {
         if (this.Finished)
            return;
         this.loadFinished.Unsubscribe(new Action<AudioClipLoadResult>(this.NotifyOnFinished));
         this.Result = result;
         this.Finished = true;
         Action onFinished = this.OnFinished;
         if (onFinished == null)
            return;
         onFinished();
      }
   }
}
