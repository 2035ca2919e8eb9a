// Stand-in for TK421's library manager. The real libraries are binary art that is missing; each one is
// replaced by a small JSON placeholder in assets/tk421 listing the templates and the named parts the
// game looks up, as blank boxes. A template that no loaded library lists is a blank clip holding one
// blank image.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using OpenTK;

namespace TK421
{
    public class LibraryManager
    {
        public enum LibraryFormat { Binary, Json }

        const float BlankSize = 40;

        readonly Dictionary<string, string> prefixes = new Dictionary<string, string>();
        readonly Dictionary<string, Dictionary<string, JsonElement>> libraries = new Dictionary<string, Dictionary<string, JsonElement>>();

        public bool IsLibraryLoaded(string name)
        {
            return libraries.ContainsKey(name);
        }

        public string PrefixForLibrary(string name)
        {
            string prefix;
            return prefixes.TryGetValue(name, out prefix) ? prefix : null;
        }

        public void LoadLibrary(string name, string folder, string prefix, LibraryFormat format, bool async)
        {
            var templates = new Dictionary<string, JsonElement>();
            var path = Path.Combine(AppContext.BaseDirectory, folder, name);
            if (File.Exists(path))
            {
                using (var document = JsonDocument.Parse(File.ReadAllText(path)))
                {
                    foreach (var template in document.RootElement.EnumerateObject())
                        templates[template.Name] = template.Value.Clone();
                }
            }
            else
            {
                Millipede.Core.Logger.Warn("LibraryManager", "missing library " + path);
            }
            libraries[name] = templates;
            prefixes[name] = prefix;
        }

        public void UnloadLibrary(string name)
        {
            libraries.Remove(name);
            prefixes.Remove(name);
        }

        public DisplayObject LoadFromTemplate(string name)
        {
            foreach (var library in libraries.Values)
            {
                JsonElement template;
                if (library.TryGetValue(name, out template))
                {
                    var root = build(template, true);
                    root.Name = name;
                    return root;
                }
            }
            var blank = new AnimatedDisplayObject { Name = name };
            blank.AddChild(blankImage(BlankSize, BlankSize));
            return blank;
        }

        public TextureImage TextureImage(string name)
        {
            return new TextureImage(name);
        }

        // A part: { name, kind (clip, image or plain), x, y, w, h, scale, rotation, frames, labels, children }.
        // A clip or image with a size holds a blank box of that size centred on its origin; a label is
        // [length] or [length, first frame] (labels follow one another when no first frame is given).
        static DisplayObject build(JsonElement part, bool root)
        {
            var kind = root ? "clip" : text(part, "kind", "clip");
            float w = number(part, "w", 0), h = number(part, "h", 0);
            DisplayObject result;
            if (kind == "image")
            {
                result = blankImage(w, h);
            }
            else if (kind == "plain")
            {
                result = new DisplayObject();
            }
            else
            {
                var clip = new AnimatedDisplayObject((int)number(part, "frames", 1));
                JsonElement labels;
                if (part.TryGetProperty("labels", out labels))
                {
                    var next = 1;
                    foreach (var label in labels.EnumerateObject())
                    {
                        var length = label.Value[0].GetInt32();
                        var start = label.Value.GetArrayLength() > 1 ? label.Value[1].GetInt32() : next;
                        clip.AddLabel(label.Name, start, length);
                        next = start + length;
                    }
                }
                if (w > 0 && h > 0)
                    clip.AddChild(blankImage(w, h));
                result = clip;
            }
            result.Name = text(part, "name", null);
            result.X = number(part, "x", 0);
            result.Y = number(part, "y", 0);
            result.Scale = number(part, "scale", 1);
            result.Rotation = number(part, "rotation", 0);
            JsonElement children;
            if (part.TryGetProperty("children", out children))
            {
                foreach (var child in children.EnumerateArray())
                    result.AddChild(build(child, false));
            }
            return result;
        }

        static ImageDisplayObject blankImage(float w, float h)
        {
            return new ImageDisplayObject(new Texture((int)w, (int)h), new Vector2(-w / 2, -h / 2), new Vector2(w, h));
        }

        static float number(JsonElement part, string key, float fallback)
        {
            JsonElement value;
            return part.TryGetProperty(key, out value) ? value.GetSingle() : fallback;
        }

        static string text(JsonElement part, string key, string fallback)
        {
            JsonElement value;
            return part.TryGetProperty(key, out value) ? value.GetString() : fallback;
        }
    }
}
