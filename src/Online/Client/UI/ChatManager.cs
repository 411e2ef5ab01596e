/*
 * Keeps the on-screen chat log and sends typed messages. Messages raised by NetworkClient's
 * onChatRecieved become ChatEntry objects under chatContent, capped at maxChatsAmount, and the
 * input field's submit sends its text back through NetworkClient. Visibility rests on two fields:
 * shouldBeVisible holds the panel open while the input is selected, and displayTime counts down in
 * LateUpdate only while nothing holds it, hiding the panel when it reaches zero. Start must run
 * before any message arrives, since it creates the stack and subscribes the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Online.Shared.Utils;


namespace Online.Client.UI
{
    public class ChatManager : MonoBehaviour
    {
        [Header("Chat")]
        [SerializeField]
        private int maxChatsAmount = 50;
        [SerializeField]
        private GameObject chatEntryPrefab;
        [SerializeField]
        private ScrollRect chatScrollRect;
        [SerializeField]
        private RectTransform chatContent;


        [Header("Text Input")]
        [SerializeField]
        private TMP_InputField chatInputText;


        /// <summary>
        /// The top of the stack is the newest entry and the bottom is the oldest.
        /// </summary>
        private Stack<ChatEntry> chat;


        private bool shouldBeVisible;
        private float displayTime;


        private NetworkClient net;


        private void Start()
        {
            net = NetworkClient.GetInstance();
            chat = new Stack<ChatEntry>();


            shouldBeVisible = false;
            displayTime = 0;


            net.onChatRecieved += AddChatEntry;
            chatInputText.onSelect.AddListener(ShowChat);
            chatInputText.onSubmit.AddListener(SendChat);
            chatInputText.onDeselect.AddListener(DeselectChat);


            HideChat();
        }


        private void OnDestroy()
        {
            // The instance is fetched again, and the handler is unsubscribed only if it still
            // exists.
            if ((net = NetworkClient.GetInstance()) != null)
                net.onChatRecieved -= AddChatEntry;
        }


        private void LateUpdate()
        {
            // The countdown runs only once nothing holds the chat open. For example, deselecting
            // the input after ShowChat leaves 1.5 s, so the panel hides about 1.5 seconds of
            // frames later.
            if (!shouldBeVisible && displayTime > 0)
            {
                displayTime -= Time.deltaTime;


                if (displayTime <= 0)
                {
                    displayTime = 0;
                    HideChat();
                }
            }
        }


        private void ShowChat(string _ = "")
        {
            chatScrollRect.gameObject.SetActive(true);


            shouldBeVisible = true;
            displayTime = 1.5f;
        }


        private void HideChat()
        {
            chatScrollRect.gameObject.SetActive(false);
        }


        private void DeselectChat(string _ = "")
        {
            shouldBeVisible = false;
        }


        private void AdaptChat()
        {
            // Content height is 50 units per entry, so 12 entries give a height of 600.
            chatContent.sizeDelta = new Vector2(chatContent.sizeDelta.x, chat.Count * 50);


            // A ScrollRect position of 0 is the bottom. A view already within the bottom 10% snaps
            // there so new lines stay in sight, while a view scrolled further up is left where it
            // is.
            if (chatScrollRect.verticalNormalizedPosition <= 0.1f)
                chatScrollRect.verticalNormalizedPosition = 0;
        }


        private void AddChatEntry(int _senderID, string _senderNickname, string _message, DateTime _sentTime)
        {
            GameObject obj = Instantiate(chatEntryPrefab, chatContent.transform);
            ChatEntry entry = obj.GetComponent<ChatEntry>();
            entry.Setup(_senderID, _senderNickname, _message, _sentTime);


            chat.Push(entry);
            // Past the maximum the oldest entry, at the bottom of the stack, goes.
            if (chat.Count > maxChatsAmount)
            {
                // Enumerating a stack runs from top to bottom, so Last() is the oldest entry.
                // Reverse lists oldest first, Skip(1) drops it, and rebuilding pushes in that
                // order so the newest is on top again.
                Destroy(chat.Last().gameObject);
                chat = new Stack<ChatEntry>(chat.Reverse().Skip(1));
            }


            // A message shows the chat for the delay without holding it open: only the selected
            // input holds it.
            bool wasHeld = shouldBeVisible;
            ShowChat();
            shouldBeVisible = wasHeld;
            AdaptChat();


            // A message longer than 20 characters is logged as its first 18 plus "...", while one
            // of 19 or 20 characters is logged in full.
            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, "CLIENT", "Adding a Chat : [player={0}, msg={1}]", _senderNickname, (_message.Length > 20 ? _message.Substring(0, 18) + "..." : _message));
        }


        private void SendChat()
        {
            SendChat(chatInputText.text);
        }


        private void SendChat(string _msg)
        {
            net.SendChat(_msg);
            // Clearing the input and releasing the hold lets LateUpdate count down the remaining
            // displayTime and then hide the chat.
            chatInputText.text = string.Empty;
            shouldBeVisible = false;
        }
    }
}
