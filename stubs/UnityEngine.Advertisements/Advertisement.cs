// Stand-in for UnityEngine.Advertisements.Advertisement: always ready; showing prints a line.
using System;

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static bool IsReady()
        {
            return true;
        }

        public static void Show()
        {
            Console.Out.WriteLine("[Ad] interstitial shown");
        }
    }
}
