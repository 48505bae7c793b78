/*
 * Plays random gibberish clips while dialogue text reveals at speed characters per second from
 * startTime. Each frame it steps through the characters due by now. It schedules a new clip on the
 * DSP clock only when the previous one is about to end. A clip starts at the previous clip's end,
 * or at the current DSP time if that end has passed. A paused time context halts progress, and
 * Stop clears the text so Update does nothing.
 */
using NaughtyAttributes;
using System;
using MibeNo.Audio;
using UnityEngine;
using UnityEngine.Audio;
using Utility;

public class DialogueGiberrishPlayer : MonoBehaviour
{
    [SerializeField]
    private AudioClip[] gibberishSounds;
    [SerializeField]
    private AudioMixerGroup audioMixerGroup;
    [SerializeField]
    private TimeContext timeContext;
    [SerializeField]
    private float speed = 25, volumeScale = 1f, pitchScale = 1f;

    private string text;
    private int currentCharacter;
    private float startTime;
    private AudioClip currentClip;
    private double currentClipEndTime;

    private void Update()
    {
        if (text == null)
        {
            return;
        }

        if (timeContext.Paused)
        {
            return;
        }

        // For example, 0.4 s after startTime at speed 25, targetCharacter is 10.
        int targetCharacter = Mathf.RoundToInt((Time.time - startTime) * speed);

        // The index starts at -1 from PlayForText and stops at the last character of the text.
        while (currentCharacter < targetCharacter && currentCharacter + 1 < text.Length)
        {
            currentCharacter++;

            // A clip is scheduled only when none exists or the current one ends within 0.05 s of
            // this frame's DSP time. Characters revealed mid-clip add no extra sound.
            if (currentClip == null || SmoothDSP.ValueOnFrameStart + 0.05 >= currentClipEndTime)
            {
                // The first clip starts 0.05 s ahead of now. For example, a 0.2 s clip at pitch 1
                // starting at 10.05 ends at 10.25.
                double clipStartTime = currentClip != null ? Math.Max(currentClipEndTime, SmoothDSP.ValueOnFrameStart) : SmoothDSP.ValueOnFrameStart + 0.05;
                AudioClip clip = RandomUtility.RandomElement(gibberishSounds);
                AudioUtils.PlayOneShotScheduled(clip, 
                    volumeScale, 
                    pitchScale,
                    audioMixerGroup,
                    128,
                    clipStartTime);
                currentClip = clip;
                // Length is divided by pitchScale because a higher pitch plays the clip faster.
                currentClipEndTime = clipStartTime + currentClip.length / pitchScale;
            }
        }
    }

    public void PlayForText(string text, float startTime)
    {
        this.text = text;
        // At -1, the first increment in Update reaches character 0.
        currentCharacter = -1;
        currentClip = null;
        this.startTime = startTime;
    }

    public void SetSpeed(float speed)
    {
        this.speed = speed;
    }

    public void Stop()
    {
        text = null;
    }

    [Button(null, EButtonEnableMode.Playmode)]
    public void Replay()
    {
        // Restarts the current text from now, using the same Time.time clock as Update.
        PlayForText(text, Time.time);
    }
}
