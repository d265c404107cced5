/*
 * Converts a PayWay value to its request string: "paypal" for PayPal, an empty string for any
 * other value.
 */
using System;

namespace Syromex.AppFramework.Services
{
    internal static class PayWayHelper
    {
        public static String ToWasString(this PayWay This)
        {
            switch (This)
            {
                case PayWay.PayPal:
                    return "paypal";
                default:
                    return string.Empty;
            }
        }
    }
}
