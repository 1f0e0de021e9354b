/*
 * Manages one XNA NetworkSession for up to two gamers over system link: CreateSystemLink hosts
 * one, FindSystemLink joins the first session found, and ConnectInvite joins an accepted invite.
 * Each of these attaches the same two handlers, one enabling voice toward newly joined talkers and
 * one that disposes and clears the session when it ends, so NetworkSession can become null at any
 * time. CreateSystemLink and FindSystemLink report failure through IsError, IsTagError and the
 * stored message instead of throwing, so callers check those flags after each call.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Octagon
{
    public class NetworkManager
    {
        string errorMessage;

        /// <summary>
        /// Session capacity is two gamers, and at most one local gamer joins an invite or fills the
        /// private slot.
        /// </summary>
        const int maxGamers = 2;
        const int maxLocalGamers = 1;

        NetworkSession networkSession;

        public NetworkSession NetworkSession
        {
            get { return networkSession; }
        }

        bool isError;
        public bool IsError
        {
            get { return isError; }
        }

        /// <summary>
        /// True only when the last create or find attempt failed with a GamerPrivilegeException;
        /// Disconnect does not clear it.
        /// </summary>
        public bool IsTagError { get; private set; }

        void GamerJoinedEventHandler(object sender, GamerJoinedEventArgs e)
        {

            // Only joiners that have voice are handled; each local gamer other than the joiner
            // itself is allowed to send voice to them.
            if (e.Gamer.HasVoice)
            {
                // パケットを処理するすべてのローカルゲーマー
                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                {
                    // 新しいゲーマー以外のゲーマーにこの新しいゲーマーの
                    // 聞こえる音声 パケットを送信を許可にしてください。 

                    if (gamer != e.Gamer)
                    {
                        gamer.EnableSendVoice(e.Gamer, true);
                    }
                   
                    
                }
            }
        }

        void SessionEndedEventHandler(object sender, NetworkSessionEndedEventArgs e)
        {
            // The end reason is kept as text, then the session is disposed and dropped, so later
            // callers see NetworkSession as null.
            errorMessage = e.EndReason.ToString();
            networkSession.Dispose();
            networkSession = null;
        }

        public void CreateSystemLink(SessionOption option,SignedInGamer gamer)
        {
            int privateGamerSlots = 0;
            // An invite game reserves one private slot, so one of the two places can only be taken
            // by invitation.
            if (option.isInvite)
            {
                privateGamerSlots = maxLocalGamers;
            }

            try
            {
                List<SignedInGamer> list = new List<SignedInGamer>();
                list.Add(gamer);

                IsTagError = false;
                isError = false;

                networkSession = NetworkSession.Create(NetworkSessionType.SystemLink, list, maxGamers, privateGamerSlots, null);

                networkSession.GamerJoined += GamerJoinedEventHandler;

                networkSession.SessionEnded += SessionEndedEventHandler;
            }
            catch (GamerPrivilegeException ee)
            {
                IsTagError = true;
                isError = true;
                errorMessage = ee.Message;
            }
            catch (Exception ee)
            {
                isError = true;
                errorMessage = ee.Message;
            }
        }

        void CreateXBoxLive(SessionOption option)
        {
        }

        void FindXBoxLive(SessionOption option)
        {
        }

        public void ConnectInvite()
        {
            if (networkSession != null)
            {
                networkSession.Dispose();
                networkSession = null;
            }

            // No try block here, so a failed join throws to the caller and leaves networkSession
            // null.
            networkSession = NetworkSession.JoinInvited(maxLocalGamers);

            networkSession.GamerJoined += GamerJoinedEventHandler;

            networkSession.SessionEnded += SessionEndedEventHandler;
        }

        public void FindSystemLink(SessionOption option, SignedInGamer gamer)
        {
            try
            {
                List<SignedInGamer> list = new List<SignedInGamer>();
                list.Add(gamer);

                IsTagError = false;
                isError = false;

                // The using block disposes the search results once the join is done; the joined
                // session itself is kept.
                using (AvailableNetworkSessionCollection availableSessions =
                NetworkSession.Find(NetworkSessionType.SystemLink, list, null))
                {
                    // With no session found the method returns with an error set and
                    // networkSession unchanged.
                    if (availableSessions.Count == 0)
                    {
                        isError = true;
                        errorMessage = "No network sessions found.";
                        return;
                    }

                    networkSession = NetworkSession.Join(availableSessions[0]);

                    networkSession.GamerJoined += GamerJoinedEventHandler;

                    networkSession.SessionEnded += SessionEndedEventHandler;
                }
            }
            catch (GamerPrivilegeException ee)
            {
                IsTagError = true;
                isError = true;
                errorMessage = ee.Message;
            }
            catch (Exception ee)
            {
                isError = true;
                errorMessage = ee.Message;
            }
        }

        public void Disconnect()
        {
            try
            {
                // Only isError is reset here; a failed dispose sets it again with the exception
                // message.
                isError = false;
                if(networkSession!=null)
                {
                    networkSession.Dispose();
                    networkSession = null;
                }
            }
            catch (Exception e)
            {
                isError = true;
                errorMessage = e.Message;
            }
        }
    }
}
