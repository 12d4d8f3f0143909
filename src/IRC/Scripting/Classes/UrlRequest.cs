/*
 * Carries one URL transfer between UrlGetSocket.UrlGet, which fills in the options, the worker
 * thread, which writes progress and results, and the property lookups that read them back.
 */
using System;
using System.Threading;

using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Scripting.Classes;

class UrlRequest
{
    internal String Url;
    internal Uri Uri;
    /// <summary>
    /// Starts as "connect"; the worker thread sets it to "download", "ok" or "fail".
    /// </summary>
    internal String State = "connect";
    internal String Redirect;
    internal Boolean Method;
    internal Boolean Type;
    internal String Target;
    internal String Alias;
    internal Int64 Id;
    internal Int64 Size;
    internal Int64 Resume;
    internal Boolean UseResume;
    internal Int64 Rcvd;
    internal DateTime EndTime;
    internal DateTime StartTime;
    internal String Reply;
    internal Boolean UsePart;
    internal String Body;
    internal String Header;
    internal Script Script;
    internal Int32 Line;
    internal String Window;
    internal Boolean Cancel;
    internal Thread Thread;
    internal Boolean UseRedirect;
    internal Boolean IgnoreSsl;
}
