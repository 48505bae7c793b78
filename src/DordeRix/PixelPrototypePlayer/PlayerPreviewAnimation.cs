/*
 * A serializable pair of a display label and an animation name, both empty by default.
 */
using System;

namespace DordeRix.PixelPrototypePlayer
{
    [Serializable]
    public class PlayerPreviewAnimation
    {
        public string name = "";
        public string animationName = "";
    }
}
