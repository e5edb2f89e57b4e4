// Stand-in for the Oculus Platform SDK (Oculus.Platform: Core, Entitlements, Request, Message).
// Entitlements.IsUserEntitledToApplication is the platform's licence check and is not rebuilt: it
// ALWAYS answers with an error (not entitled). No setting, key, date or flag passes it.
// Answers arrive as the platform's do: after the call returns, in a later frame.
using System.Collections.Generic;
using UnityEngine;

namespace Oculus.Platform.Models
{
    public class PlatformInitialize { }
}

namespace Oculus.Platform
{
    public class Message
    {
        readonly string error;
        internal Message(string error) { this.error = error; }
        public bool IsError { get { return error != null; } }
    }

    public class Message<T> : Message
    {
        internal Message(T data, string error) : base(error) { Data = data; }
        public T Data { get; private set; }
    }

    public class Request
    {
        static readonly List<Request> pending = new List<Request>();
        static Request()
        {
            EngineHost.AfterLateUpdate += dt => Deliver();
            EngineHost.OnReset += pending.Clear;
        }

        readonly int frame = Time.frameCount;
        readonly Message message;
        System.Action<Message> callback;

        internal Request(Message message) { this.message = message; pending.Add(this); }

        public Request OnComplete(System.Action<Message> callback) { this.callback = callback; return this; }

        static void Deliver()
        {
            foreach (Request r in pending.ToArray())
            {
                if (r.frame >= Time.frameCount) continue;
                pending.Remove(r);
                if (r.callback != null) r.callback(r.message);
            }
        }
    }

    public class Request<T> : Request
    {
        internal Request(Message<T> message) : base(message) { }

        public Request<T> OnComplete(System.Action<Message<T>> callback)
        {
            base.OnComplete(m => callback((Message<T>)m));
            return this;
        }
    }

    public static class Core
    {
        public static Request<Models.PlatformInitialize> AsyncInitialize(string appId)
        {
            return new Request<Models.PlatformInitialize>(new Message<Models.PlatformInitialize>(new Models.PlatformInitialize(), null));
        }
    }

    public static class Entitlements
    {
        public static Request IsUserEntitledToApplication()
        {
            return new Request(new Message("The user is not entitled to this application."));
        }
    }
}
