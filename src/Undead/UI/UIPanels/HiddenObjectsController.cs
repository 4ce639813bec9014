using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Undead.HiddenObjects;

namespace Undead.UI.UIPanels
{
    /// <summary>
    /// Runs one hidden-objects game over the current scene: shows the instructions, counts the time
    /// and the missed clicks down, offers more of both for a price when either runs out, and reports
    /// the finished session. Close removes the game and goes back to the scene given to Play.
    /// </summary>
    public class HiddenObjectsController : MonoBehaviour
    {
        private const int PurchaseTimeCost = 10;
        private const int PurchaseTimeAmount = 30;
        private const int PurchaseClicksAmount = 3;
        /// <summary>
        /// The red pulse starts when this many seconds are left and strengthens toward zero.
        /// </summary>
        private const float PulseTime = 10f;

        [SerializeField] private HiddenObjectsScenePanel scenePanel;
        [SerializeField] private HiddenObjectsToFindPanel toFindPanel;
        [SerializeField] private HiddenObjectsInstructionsPanel instructionsPanel;
        [SerializeField] private PurchaseTimePanel purchaseTimePanel;
        [SerializeField] private PulsePanel pulsePanel;
        [SerializeField] private Text statusText;

        private static HiddenObjectsController instance;
        private static string returnSceneName;

        private HiddenObjectsSession session;
        private HiddenObjectsSceneStyle sceneStyle = new HiddenObjectsSceneStyle();
        private Action<HiddenObjectsSession> onFinished;
        private Action<int, Action<bool>> onPurchaseTime;
        private float timeLeft;
        private int missesLeft;
        private bool running;

        public static void Play(string sceneName, string miscellaneousData, Action<HiddenObjectsSession> onFinished, Action<int, Action<bool>> onPurchaseTime)
        {
            // A replay starts over on a fresh copy of the game.
            if (instance != null)
            {
                Destroy(instance.gameObject);
            }

            returnSceneName = sceneName;
            instance = ((GameObject)Instantiate(Resources.Load("Prefabs/HiddenObjects/HiddenObjectsCanvas"))).GetComponent<HiddenObjectsController>();
            instance.Begin(HiddenObjectsScene.Parse(miscellaneousData), onFinished, onPurchaseTime);
        }

        public static void Close()
        {
            if (instance != null)
            {
                Destroy(instance.gameObject);
                instance = null;
            }

            // Reloading the scene redraws the map with the stars and rewards just earned.
            Util.loadScene(returnSceneName);
        }

        private void Begin(HiddenObjectsScene scene, Action<HiddenObjectsSession> onFinished, Action<int, Action<bool>> onPurchaseTime)
        {
            this.onFinished = onFinished;
            this.onPurchaseTime = onPurchaseTime;

            session = new HiddenObjectsSession(scene);
            timeLeft = scene.TimeLimit;
            missesLeft = scene.MaxMisses;

            // Sprites are loaded by index up to the highest one the scene uses.
            int lastSprite = scene.SpriteIndex;
            foreach (HiddenObject hiddenObject in scene.HiddenObjects)
            {
                lastSprite = Mathf.Max(lastSprite, hiddenObject.SpriteIndex);
            }
            while (SpritesBank.Sprites.Count <= lastSprite)
            {
                SpritesBank.Sprites.Add(Resources.Load<Sprite>("Sprites/HiddenObjects/" + SpritesBank.Sprites.Count));
            }

            scenePanel.Initialize(OnBackgroundClicked);
            toFindPanel.Initialize(ShowHint, HideHint);
            purchaseTimePanel.Disable();
            pulsePanel.Disable();

            scenePanel.Enable(session, sceneStyle);
            toFindPanel.Enable(session);
            UpdateStatus();

            // The clock starts once the instructions have faded.
            instructionsPanel.Enable(session, () => running = true);
        }

        private void Update()
        {
            if (!running)
            {
                return;
            }

            timeLeft -= Time.deltaTime;

            if (timeLeft < PulseTime)
            {
                pulsePanel.Enable(0.5f * (1f - Mathf.Max(timeLeft, 0f) / PulseTime));
            }

            if (timeLeft <= 0f)
            {
                timeLeft = 0f;
                OfferPurchase();
            }

            UpdateStatus();
        }

        /// <summary>
        /// Clicks the scene where the object drawn with this sprite lies; an index that is not in
        /// the scene is a missed click.
        /// </summary>
        public void Find(int spriteIndex)
        {
            OnBackgroundClicked(session.Scene.HiddenObjects.FindAll(o => o.SpriteIndex == spriteIndex), Vector2.zero);
        }

        public void Abandon()
        {
            Finish(HiddenObjectsSessionState.Abandoned);
        }

        private void OnBackgroundClicked(List<HiddenObject> clickedObjects, Vector2 clickPoint)
        {
            if (!running)
            {
                return;
            }

            if (!session.Click(clickedObjects, clickPoint))
            {
                missesLeft--;
            }

            scenePanel.UpdateContent(session, sceneStyle);
            toFindPanel.Enable(session);
            UpdateStatus();

            if (session.HiddenObjectsToFind.Count == 0)
            {
                Finish(HiddenObjectsSessionState.Won);
            }
            else if (missesLeft <= 0)
            {
                OfferPurchase();
            }
        }

        /// <summary>
        /// Holding an object in the to-find strip rings it in the scene until release.
        /// </summary>
        private void ShowHint(HiddenObject hiddenObject)
        {
            session.HintSizes[hiddenObject] = 1f;
            scenePanel.UpdateContent(session, sceneStyle);
        }

        private void HideHint()
        {
            session.HintSizes.Clear();
            scenePanel.UpdateContent(session, sceneStyle);
        }

        private void OfferPurchase()
        {
            running = false;

            purchaseTimePanel.Enable(PurchaseTimeCost, PurchaseTimeAmount, PurchaseClicksAmount, (bool accepted) =>
            {
                if (!accepted || onPurchaseTime == null)
                {
                    Finish(HiddenObjectsSessionState.Lost);
                    return;
                }

                onPurchaseTime(PurchaseTimeCost, (bool purchased) =>
                {
                    if (purchased)
                    {
                        timeLeft += PurchaseTimeAmount;
                        missesLeft += PurchaseClicksAmount;
                        pulsePanel.Disable();
                        running = true;
                        UpdateStatus();
                    }
                    else
                    {
                        Finish(HiddenObjectsSessionState.Lost);
                    }
                });
            });
        }

        private void Finish(HiddenObjectsSessionState state)
        {
            running = false;
            pulsePanel.Disable();
            purchaseTimePanel.Disable();
            session.State = state;

            if (onFinished != null)
            {
                onFinished(session);
            }
        }

        private void UpdateStatus()
        {
            List<string> toFind = session.HiddenObjectsToFind.ConvertAll(o => o.SpriteIndex.ToString());
            statusText.text = "time " + (int)Math.Ceiling(timeLeft) + "  misses left " + missesLeft + "  find " + string.Join(",", toFind.ToArray());
        }
    }
}
