using System;
using System.Collections.Generic;

namespace Undead.HiddenObjects
{
    /// <summary>
    /// A scene read from a quest's miscellaneousData, "background;object,object,...;seconds;misses",
    /// for example "0;1,2,3,4;90;5": background sprite 0, objects drawn with sprites 1 to 4 (all to
    /// find), 90 seconds and 5 missed clicks. Seconds and misses may be left out.
    /// </summary>
    public class HiddenObjectsScene
    {
        public int SpriteIndex;
        public List<HiddenObject> HiddenObjects = new List<HiddenObject>();
        public float TimeLimit = 90f;
        public int MaxMisses = 5;

        public static HiddenObjectsScene Parse(string data)
        {
            string[] parts = data.Split(';');
            if (parts.Length < 2)
            {
                throw new FormatException("Hidden objects data needs \"background;object,object,...\": " + data);
            }

            HiddenObjectsScene scene = new HiddenObjectsScene();
            scene.SpriteIndex = int.Parse(parts[0].Trim());

            foreach (string item in parts[1].Split(','))
            {
                if (item.Trim().Length > 0)
                {
                    scene.HiddenObjects.Add(new HiddenObject(int.Parse(item.Trim())));
                }
            }

            if (parts.Length > 2 && parts[2].Trim().Length > 0)
            {
                scene.TimeLimit = float.Parse(parts[2].Trim(), System.Globalization.CultureInfo.InvariantCulture);
            }

            if (parts.Length > 3 && parts[3].Trim().Length > 0)
            {
                scene.MaxMisses = int.Parse(parts[3].Trim());
            }

            return scene;
        }
    }
}
