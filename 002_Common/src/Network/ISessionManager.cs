/*
 * Declares a session contract: query or force expiry, subscribe to expiry notifications, and read
 * the session's cookies.
 */
using System.Net;
using System.Collections.Generic;
using System;

namespace Common.Network
{
    public interface ISessionManager
    {
        bool IsCurrentSessionExpired { get; }
        event EventHandler SessionExpired;
        void ExpireSession();
        List<Cookie> GetCookies();
    }
}
