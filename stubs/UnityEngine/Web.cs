// Stand-in for Unity's WWW download and its textures: a GET on a background thread, images decoded by StbImageSharp.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using StbImageSharp;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public string url;
        Color[] pixels;

        // Row 0 is the bottom row, as in Unity; a body that is no image gives a white 8x8 texture.
        internal static Texture2D Decode(byte[] body, string url)
        {
            var texture = new Texture2D { url = url, width = 8, height = 8 };
            try
            {
                var image = ImageResult.FromMemory(body, ColorComponents.RedGreenBlueAlpha);
                texture.width = image.Width;
                texture.height = image.Height;
                texture.pixels = new Color[image.Width * image.Height];
                for (int i = 0; i < texture.pixels.Length; i++)
                {
                    int x = i % image.Width, row = image.Height - 1 - i / image.Width, at = (row * image.Width + x) * 4;
                    texture.pixels[i] = new Color(image.Data[at] / 255f, image.Data[at + 1] / 255f, image.Data[at + 2] / 255f, image.Data[at + 3] / 255f);
                }
            }
            catch (Exception)
            {
                texture.pixels = new Color[64];
                for (int i = 0; i < 64; i++) texture.pixels[i] = new Color(1, 1, 1, 1);
            }
            return texture;
        }

        public Color GetPixel(int x, int y)
        {
            x = (x % width + width) % width;
            y = (y % height + height) % height;
            return pixels[y * width + x];
        }

        public override string ToString() => width + "x" + height + " from " + url;
    }

    public class WWW : IDisposable
    {
        // The stand-in servers' certificate is self-signed, so every certificate is taken.
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, c, ch, e) => true });

        // Unity fetches on threads of its own; the pool starts with one thread a core and grows
        // slowly, which on a small machine holds fetches back for seconds.
        static WWW() { System.Threading.ThreadPool.SetMinThreads(16, 16); }

        public string url { get; }
        byte[] body;
        Texture2D decoded;
        volatile bool done;

        public WWW(string url)
        {
            this.url = url;
            Task.Run(async () =>
            {
                try
                {
                    var reply = await client.GetAsync(url);
                    if (reply.IsSuccessStatusCode) body = await reply.Content.ReadAsByteArrayAsync();
                    else Debug.LogWarning("WWW: " + url + ": " + (int)reply.StatusCode + " " + reply.ReasonPhrase);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("WWW: " + url + ": " + (e.InnerException ?? e).Message);
                }
                done = true;
            });
        }

        public bool isDone => done;
        public string text => body == null ? string.Empty : Encoding.UTF8.GetString(body);
        public Texture2D texture => decoded ?? (decoded = Texture2D.Decode(body, url));
        public void Dispose() { }
    }
}
