/*
 * Carries game messages as reliable Photon events. SendMessage checks who may send to whom, picks
 * the receivers and raises the event, and OnEvent turns incoming events back into a sender, code
 * and payload for onMessageReceived. Codes up to 99 travel as sent, while compressed payloads go
 * out with 100 added so the receiver knows to pass them through Inflate.
 */
using System;
using UnityEngine;
using ExitGames.Client.Photon;
using Photon.Realtime;
using Photon.Pun;

namespace MiroRix.Network
{
    /// <summary>
    /// In Photon, the host is the MasterClient
    /// </summary>
    public class PhotonMessageTransport : MessageTransport, IOnEventCallback
    {
        private PhotonConnectionManager network;

        public PhotonMessageTransport(PhotonConnectionManager network)
        {
            this.network = network;
            // Registration is what lets OnEvent receive events; the finalizer removes it.
            PhotonNetwork.AddCallbackTarget(this);
        }

        ~PhotonMessageTransport()
        {
            PhotonNetwork.RemoveCallbackTarget(this);
        }

        private RaiseEventOptions hostOptions = new RaiseEventOptions { Receivers = ReceiverGroup.MasterClient };

        /// <summary>
        /// One shared instance whose single target actor is overwritten on every client send, e.g.
        /// sending to actor 3 sets it to 3.
        /// </summary>
        private RaiseEventOptions clientOptions = new RaiseEventOptions
        {
            TargetActors = new[] {0},
            Receivers = ReceiverGroup.Others
        };

        private RaiseEventOptions allOptions = new RaiseEventOptions { Receivers = ReceiverGroup.All };

        public override void SendMessage(byte messageCode, MessageTransport.MessageTarget target, Photon.Realtime.Player targetClient, byte[] message,
            bool compress)
        {
            if (!network.IsConnected)
                throw new NetworkException("Cannot send message: Network is not connected.");

            // Together these let a non-host address only the host and bar the host from addressing
            // itself.
            if (target == MessageTransport.MessageTarget.Host && network.IsHost)
                throw new NetworkException("Cannot send message to host: this client IS the host...");

            if (target != MessageTransport.MessageTarget.Host && !network.IsHost)
                throw new NetworkException("Only host may send messages to other clients");

            if (target == MessageTransport.MessageTarget.Client && targetClient == null)
                throw new NetworkException("Cannot send a single client message without a target client");

            // The limit keeps plain codes below the 100 offset used for compression, so code 7
            // sent compressed goes out as 107.
            if (messageCode > 99)
                throw new ArgumentException("Code " + messageCode + " out of range, should be 1-99");

            // Default remains only for a target outside the three handled cases.
            var options = RaiseEventOptions.Default;
            switch (target)
            {
                case MessageTransport.MessageTarget.Client:
                    options = clientOptions;
                    options.TargetActors[0] = targetClient.ActorNumber;
                    break;
                case MessageTransport.MessageTarget.All:
                    options = allOptions;
                    break;
                case MessageTransport.MessageTarget.Host:
                    options = hostOptions;
                    break;
            }

            if (compress)
            {
                PhotonNetwork.RaiseEvent((byte) (messageCode + 100), Deflate(message), options,
                        SendOptions.SendReliable);
                return;
            }

            PhotonNetwork.RaiseEvent(messageCode, message, options, SendOptions.SendReliable);
        }

        public void OnEvent(EventData photonEvent)
        {
            byte eventCode = photonEvent.Code;
            // Codes above 200 are ignored; Photon reserves that range for its own events.
            if (eventCode <= 200)
            {
                byte[] msg = (byte[])photonEvent.CustomData;
                // Codes 101 to 200 mark compressed messages: 107 is restored to 7 and its payload
                // inflated.
                if (photonEvent.Code > 100)
                {
                    eventCode -= 100;
                    msg = Inflate(msg);
                }

                // Sender is the actor number of the client that raised the event.
                onMessageReceived.Invoke(photonEvent.Sender, eventCode, msg);
            }
        }
    }
}
