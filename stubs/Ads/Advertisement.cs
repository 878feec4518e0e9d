// Stand-in for the ad service SDK: no ad network; "showing" an ad prints a line and finishes at once.
using System;
using UnityEngine;

namespace Ads
{
    /// <summary>Shows (prints) an interstitial ad and calls back when it is done.</summary>
    public static class Advertisement
    {
        /// <summary>Number of ads shown in this run.</summary>
        public static int shownCount;

        public static void Show(Action onFinished)
        {
            shownCount++;
            Debug.Log("Ad shown");
            onFinished();
        }
    }
}
