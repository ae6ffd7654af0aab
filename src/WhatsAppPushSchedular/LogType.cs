/*
 * Categories written into each log line through ToString in Logger.Log.
 */
using System;

namespace WhatsAppPushSchedular
{
    public enum LogType
    {
        Info,
        Message,
        Exception
    }
}
