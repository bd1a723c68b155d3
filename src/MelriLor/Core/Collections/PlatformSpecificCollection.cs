using System;
using UnityEngine;

namespace MelriLor.Core.Collections
{
    /// <summary>
    /// One collection of items per platform; Current is the one for the platform the game runs on.
    /// </summary>
    [Serializable]
    public class PlatformSpecificCollection<TCollection, T> where TCollection : SinglePlatformCollection<T>, new()
    {
        public TCollection Android = new TCollection();
        public TCollection iOS = new TCollection();
        public TCollection Default = new TCollection();

        public TCollection Current
        {
            get
            {
                switch (UnityEngine.Application.platform)
                {
                    case RuntimePlatform.Android:
                        return Android;
                    case RuntimePlatform.IPhonePlayer:
                        return iOS;
                    default:
                        return Default;
                }
            }
        }
    }
}
