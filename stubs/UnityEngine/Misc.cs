// Stand-in for the Unity engine: WWW over HTTP, audio (silent), physics holders (nothing collides), input, device info.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient http = new HttpClient();
        static Task last = Task.CompletedTask;
        volatile bool done;
        byte[] data;
        string err;

        public WWW(string url) { Send(() => new HttpRequestMessage(HttpMethod.Get, url)); }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            Send(() =>
            {
                var req = new HttpRequestMessage(HttpMethod.Post, url) { Content = new ByteArrayContent(postData ?? new byte[0]) };
                if (headers != null)
                    foreach (var h in headers)
                        if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value)) req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                return req;
            });
        }

        // Requests leave one at a time, in the order they are made, so the last save made is the one kept.
        void Send(Func<HttpRequestMessage> request)
        {
            last = last.ContinueWith(async _ =>
            {
                try
                {
                    using (var resp = await http.SendAsync(request()))
                    {
                        data = await resp.Content.ReadAsByteArrayAsync();
                        if (!resp.IsSuccessStatusCode) err = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    }
                }
                catch (Exception e) { err = e.Message; }
                done = true;
            }, TaskScheduler.Default).Unwrap();
        }

        public bool isDone { get { return done; } }
        public override bool keepWaiting { get { return !done; } }
        public string error { get { return done ? err : null; } }
        public byte[] bytes { get { return done && data != null ? data : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        // A blank texture of the downloaded image's size (read from its PNG header); other data leaves it as it was.
        public Texture2D texture { get { var t = new Texture2D(4, 4); LoadImageIntoTexture(t); return t; } }
        public void LoadImageIntoTexture(Texture2D tex)
        {
            byte[] b = bytes;
            if (b.Length >= 24 && Encoding.ASCII.GetString(b, 12, 4) == "IHDR") tex.Resize(BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(20)));
        }
        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
        /// <summary>
        /// Dispose does nothing in this stub, so a queued request still runs and later fills in the
        /// result, unlike Unity's WWW, whose Dispose aborts the request.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public void Play() { }
        public void Stop() { }
        public void PlayOneShot(AudioClip clip) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }
    public sealed class BoxCollider : Collider { }
    public class Collider2D : Behaviour { }
    public sealed class BoxCollider2D : Collider2D { }

    public sealed class Rigidbody2D : Component
    {
        public void AddForce(Vector2 force) { }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Input
    {
        public static void ResetInputAxes() { }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in Device"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        /// <summary>
        /// A new random identifier is made each time the process starts, unlike Unity, where this
        /// value stays the same for the device across runs.
        /// </summary>
        public static string deviceUniqueIdentifier { get; } = Guid.NewGuid().ToString("N");
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    public enum TouchScreenKeyboardType { Default }

    public sealed class TouchScreenKeyboard
    {
        public static bool hideInput { get; set; }
        public string text { get; set; } = "";
        public bool done { get; private set; }
        public bool wasCanceled { get; private set; }
        /// <summary>
        /// The keyboard returned here never sets done or wasCanceled, so code waiting for it to
        /// finish waits forever, unlike Unity, where those flags change when the user closes the
        /// on-screen keyboard.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default)
        {
            return new TouchScreenKeyboard { text = text };
        }
    }

    public static class Social
    {
        public static SocialPlatforms.ILocalUser localUser { get; } = new LocalUser();
        sealed class LocalUser : SocialPlatforms.ILocalUser { public bool authenticated { get { return false; } } }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser { bool authenticated { get; } }
}
