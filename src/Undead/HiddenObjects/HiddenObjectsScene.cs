using System;
using System.Collections.Generic;
using Facebook.MiniJSON;

namespace Undead.HiddenObjects
{
    /// <summary>
    /// A scene read from a quest's miscellaneousData, a JSON object such as
    /// {"scene":0,"objects":[1,2,3,4],"seconds":90,"misses":5}: background sprite 0, objects drawn
    /// with sprites 1 to 4 (all to find), 90 seconds and 5 missed clicks. Seconds and misses may be
    /// left out.
    /// </summary>
    public class HiddenObjectsScene
    {
        public int SpriteIndex;
        public List<HiddenObject> HiddenObjects = new List<HiddenObject>();
        public float TimeLimit = 90f;
        public int MaxMisses = 5;

        public static HiddenObjectsScene Parse(string data)
        {
            Dictionary<string, object> json = Json.Deserialize(data) as Dictionary<string, object>;
            if (json == null || !json.ContainsKey("scene") || !(json.ContainsKey("objects") && json["objects"] is List<object>))
            {
                throw new FormatException("Hidden objects data needs {\"scene\":n,\"objects\":[n,...]}: " + data);
            }

            HiddenObjectsScene scene = new HiddenObjectsScene();
            scene.SpriteIndex = Convert.ToInt32(json["scene"]);

            foreach (object spriteIndex in (List<object>)json["objects"])
            {
                scene.HiddenObjects.Add(new HiddenObject(Convert.ToInt32(spriteIndex)));
            }

            if (json.ContainsKey("seconds"))
            {
                scene.TimeLimit = Convert.ToSingle(json["seconds"]);
            }

            if (json.ContainsKey("misses"))
            {
                scene.MaxMisses = Convert.ToInt32(json["misses"]);
            }

            return scene;
        }
    }
}
