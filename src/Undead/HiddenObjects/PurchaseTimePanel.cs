/*
 * Shows a yes/no purchase prompt. Enable activates the panel, writes the cost and amounts into its
 * texts and stores a callback. The OK and No buttons, wired once in Awake, pass true or false to
 * that callback and then hide the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;

namespace Undead.HiddenObjects
{
    public class PurchaseTimePanel : MonoBehaviour
    {
        [SerializeField]
        private Text purchaseCostText;
        [SerializeField]
        private Text purchaseAmountText;

        [SerializeField]
        private Button okButton;
        [SerializeField]
        private Button noButton;

        /// <summary>
        /// Replaced on each Enable call, so a button click answers only the most recent caller.
        /// </summary>
        private Action<bool> callback;

        private void Awake()
        {
            okButton.onClick.AddListener(() =>
            {
                if (callback != null)
                    callback(true);

                Disable();
            });

            noButton.onClick.AddListener(() =>
            {
                if (callback != null)
                    callback(false);

                Disable();
            });
        }

        public void Enable(int purchaseCost, int purchaseTimeAmount, int purchaseClicksAmount, Action<bool> callback)
        {
            gameObject.SetActive(true);
            this.callback = callback;
            purchaseCostText.text = purchaseCost.ToString();
            // For example, 30 and 5 give "Get 30 seconds and 5 misses for", and the cost appears
            // in its own text.
            purchaseAmountText.text = "Get " + purchaseTimeAmount.ToString() + " seconds and " + purchaseClicksAmount + " misses for";
        }

        public void Disable()
        {
            gameObject.SetActive(false);
        }
    }
}
