using System.Collections.Generic;
using UnityEngine;

namespace Undead.HiddenObjects
{
    /// <summary>
    /// One play of a scene: what is still to find, what was found, where the player missed and how
    /// it ended. State is only meaningful once the session has finished.
    /// </summary>
    public class HiddenObjectsSession
    {
        public HiddenObjectsScene Scene;
        public List<HiddenObject> HiddenObjectsToFind;
        public List<HiddenObject> HiddenObjectsFound = new List<HiddenObject>();
        public List<HiddenObject> VisibleObjects;
        public Dictionary<HiddenObject, float> HintSizes = new Dictionary<HiddenObject, float>();
        public List<Vector2> MissedClicks = new List<Vector2>();
        public HiddenObjectsSessionState State;

        public HiddenObjectsSession(HiddenObjectsScene scene)
        {
            Scene = scene;
            HiddenObjectsToFind = new List<HiddenObject>(scene.HiddenObjects);
            VisibleObjects = new List<HiddenObject>(scene.HiddenObjects);
        }

        /// <summary>
        /// Marks the clicked objects that were still to find; returns false when none was.
        /// </summary>
        public bool Click(List<HiddenObject> clickedObjects, Vector2 clickPoint)
        {
            bool hit = false;

            foreach (HiddenObject hiddenObject in clickedObjects)
            {
                if (HiddenObjectsToFind.Remove(hiddenObject))
                {
                    HiddenObjectsFound.Add(hiddenObject);
                    HintSizes.Remove(hiddenObject);
                    hit = true;
                }
            }

            if (!hit)
            {
                MissedClicks.Add(clickPoint);
            }

            return hit;
        }
    }
}
