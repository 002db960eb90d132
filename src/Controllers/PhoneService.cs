/*
 * Keeps one shared registry of phones and routes calls through it: the static entry points forward
 * to a single instance made by Create, and they do nothing (FindCall returns null) before Create
 * has run or after Destroy. Placing a call asks every registered phone whether the call is valid
 * for it and rings the phones that accept. It may also arm a persisted alarm that stops the call
 * if the call is still pending when time runs out. A phone registered while a call rings picks
 * that call up, and unregistering the last phone holding a call aborts it. Texts skip the registry
 * and go to a phone found in the callee's inventory.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using static Sims3.Gameplay.Situations.NpcParty;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Controllers;

namespace Sims3.Gameplay.Controllers
{
    [Persistable(false)]
    public class PhoneService : IDisposable
    {
        #region Time of day constants
        /// <summary>
        /// Tunable hour limits for calling. This class only exposes them through the read-only
        /// properties below and never checks them itself.
        /// </summary>
        [Tunable, TunableComment("Time of day it is too late to call")]
        private static int kHourItsTooLateToCall = 22;
        public static int HourItsTooLateToCall
        {
            get { return PhoneService.kHourItsTooLateToCall; }
        }

        [Tunable, TunableComment("Time of day it is too early to call")]
        private static int kHourItsTooEarlyToCall = 4;
        public static int HourItsTooEarlyToCall
        {
            get { return PhoneService.kHourItsTooEarlyToCall; }
        }

        [Tunable, TunableComment("Time of day it is okay to call")]
        private static int kHourItsOkayToCall = 7;
        public static int HourItsOkayToCall
        {
            get { return PhoneService.kHourItsOkayToCall; }
        }
        #endregion

        /// <summary>
        /// Single instance behind the static API. Create replaces any existing instance without
        /// disposing it.
        /// </summary>
        private static PhoneService sPhoneService;

        /// <summary>
        /// Registered phones, kept free of duplicates by RegisterPhoneInternal. Calls are tracked
        /// only through each phone's IncomingCall, never in a list of their own.
        /// </summary>
        private List<IPhone> mPhones = new List<IPhone>();

        public static void Create()
        {
            sPhoneService = new PhoneService();
        }

        public static void Destroy()
        {
            if (sPhoneService != null)
            {
                sPhoneService.Dispose();
                sPhoneService = null;
            }
        }

        public static void RegisterPhone(IPhone phone)
        {
            if (sPhoneService != null)
            {
                sPhoneService.RegisterPhoneInternal(phone);
            }
        }

        public static void UnregisterPhone(IPhone phone)
        {
            if (sPhoneService != null)
            {
                sPhoneService.UnregisterPhoneInternal(phone);
            }
        }

        public static void PlaceCall(PhoneCall call, float timeoutInMinutes)
        {
            if (sPhoneService != null)
            {
                sPhoneService.PlaceCallInternal(call, timeoutInMinutes);
            }
        }

        public static void StopCall(PhoneCall call)
        {
            if (sPhoneService != null)
            {
                sPhoneService.StopCallInternal(call);
            }
        }

        public static void ReceiveText(SimDescription caller, Sim callee, PhoneTextingAnimStates state, string balloonIcon, string tnsText)
        {
            ReceiveText(caller, callee, state, balloonIcon, tnsText, null);
        }

        public static void ReceiveText(SimDescription caller, Sim callee, PhoneTextingAnimStates state, string balloonIcon, string tnsText, CallInvitationToNpcPartyCallback viewTextCB)
        {
            if (sPhoneService != null)
            {
                sPhoneService.ReceiveTextInternal(caller, callee, state, balloonIcon, tnsText, viewTextCB);
            }
        }

        public static void CeaseRinging(PhoneCall call)
        {
            if (sPhoneService != null)
            {
                sPhoneService.CeaseRingingInternal(call);
            }
        }

        public static PhoneCall FindCall(uint callId)
        {
            if (sPhoneService != null)
            {
                return sPhoneService.FindCallInternal(callId);
            }
            return null;
        }

        public static void StopAllCalls()
        {
            if (sPhoneService != null)
            {
                sPhoneService.StopAllCallsInternal();
            }
        }

        /// <summary>
        /// Alarm target for a call timeout. It keeps only the call id, so when the alarm fires it
        /// looks the call up again through FindCall and does nothing if no registered phone still
        /// holds it.
        /// </summary>
        [Persistable]
        private class TimeoutRecord
        {
            private uint mCallId;
            private AlarmHandle mAlarmHandle;

            public TimeoutRecord(uint callId)
            {
                mCallId = callId;
            }

            /// <summary>
            /// The parameterless constructor is private, so other code can only build a record that
            /// carries a call id.
            /// </summary>
            private TimeoutRecord() { }

            public AlarmHandle AlarmHandle
            {
                set { mAlarmHandle = value; }
            }

            public void PhoneCallTimedOut()
            {
                PhoneCall call = FindCall(mCallId);
                // Only a call that is still pending is stopped; a call that is no longer pending
                // is left alone.
                if (call != null && call.IsPending)
                {
                    StopCall(call);
                }
            }
        }

        private PhoneService()
            : base()
        { }

        /// <summary>
        /// The finalizer and Dispose share one path. Only an explicit Dispose suppresses
        /// finalization, and neither path does any other cleanup.
        /// </summary>
        ~PhoneService()
        {
            Dispose(true);
        }

        public void Dispose()
        {
            Dispose(false);
        }

        private void Dispose(bool bFromDtor)
        {
            if (!bFromDtor)
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// A phone added while another phone is ringing is handed the first ringing call that it
        /// reports as Valid, so the new phone joins that call.
        /// </summary>
        private void RegisterPhoneInternal(IPhone phone)
        {
            PhoneCall pendingCall = null;
            if (mPhones.Contains(phone))
            {
                return; // Do nothing
            }

            foreach (IPhone currPhone in mPhones)
            {
                if (currPhone == phone)
                {
                    return; // Do nothing
                }
                PhoneCall incomingCall = currPhone.IncomingCall;
                if (incomingCall != null)
                {
                    PhoneCallValidity validity = phone.GetCallValidity(incomingCall);
                    if (validity == PhoneCallValidity.Valid)
                    {
                        pendingCall = incomingCall;
                        break;
                    }
                }
            }
            // The phone is added before SetIncomingCall, so it is already in mPhones when it takes
            // the call.
            mPhones.Add(phone);
            if (pendingCall != null)
            {
                phone.SetIncomingCall(pendingCall);
            }
        }

        private void UnregisterPhoneInternal(IPhone phone)
        {
            if (mPhones.Contains(phone))
            {
                // The call is captured before removal. If any remaining phone still holds the same
                // call, the call survives; otherwise this phone was its last holder and the call
                // is aborted. A phone with no incoming call aborts nothing.
                PhoneCall phoneCall = phone.IncomingCall;
                mPhones.Remove(phone);
                foreach (IPhone otherPhone in mPhones)
                {
                    if (otherPhone.IncomingCall == phoneCall)
                    {
                        phoneCall = null;
                        break;
                    }
                }
                if (phoneCall != null)
                {
                    phone.IncomingCall.Abort(false);
                }
            }
        }

        private void PlaceCallInternal(PhoneCall call, float timeoutInMinutes)
        {
            List<IPhone> validPhones = new List<IPhone>();
            foreach (IPhone phone in mPhones)
            {
                PhoneCallValidity validity = phone.GetCallValidity(call);
                // A single LineBusy answer aborts the whole call before any phone is rung, even if
                // other phones reported Valid.
                if (validity == PhoneCallValidity.LineBusy)
                {
                    // Bail out of the call, something bad has happened.
                    call.Abort(true);
                    return;
                }
                else if (validity == PhoneCallValidity.Valid)
                {
                    validPhones.Add(phone);
                }
            }

            bool foundPhone = false;

            // Every valid phone is offered the call, and one acceptance is enough for the call to
            // stand. If no phone accepts, the call is aborted.
            foreach (IPhone phone in validPhones)
            {
                if (phone.SetIncomingCall(call))
                {
                    foundPhone = true;
                }
            }
            if (!foundPhone)
            {
                call.Abort(true);
                return;
            }
            else
            {
                // A timeout of zero or less arms no alarm, so the call rings until something else
                // stops it. With a timeout of 30, PhoneCallTimedOut runs after 30 game minutes,
                // and the alarm is persisted with only the call id.
                if (timeoutInMinutes > 0f)
                {
                    TimeoutRecord handler = new TimeoutRecord(call.CallId);
                    handler.AlarmHandle = AlarmManager.Global.AddAlarm(timeoutInMinutes, TimeUnit.Minutes, new AlarmTimerCallback(handler.PhoneCallTimedOut), "PhoneCallTimedOut", AlarmType.AlwaysPersisted, null);
                }
            }
        }

        private void ReceiveTextInternal(SimDescription caller, Sim callee, PhoneTextingAnimStates state, string balloonIcon, string tnsText, CallInvitationToNpcPartyCallback viewTextCB)
        {
            // Only the callee's inventory is searched, not the registered phones. When no phone is
            // found, the text is dropped.
            IPhone phone = callee.Inventory.Find<IPhone>();
            if (phone != null)
            {
                phone.PushReceiveTextInteraction(caller, callee, state, balloonIcon, tnsText, viewTextCB);
            }
        }

        private void StopCallInternal(PhoneCall call)
        {
            // Every registered phone is told to stop the call, whether or not it holds it, and the
            // call is aborted afterwards.
            foreach (IPhone phone in mPhones)
            {
                phone.StopCall(call);
            }
            call.Abort(true);
        }

        private void CeaseRingingInternal(PhoneCall call)
        {
            // Only the ringing stops on each phone; the call itself is not aborted.
            foreach (IPhone currPhone in mPhones)
            {
                currPhone.CeaseRinging(call);
            }
        }

        private PhoneCall FindCallInternal(uint callId)
        {
            // Returns the first match in registration order, or null when no phone holds a call
            // with that id.
            foreach (IPhone phone in mPhones)
            {
                PhoneCall incomingCall = phone.IncomingCall;
                if (incomingCall != null && incomingCall.CallId == callId)
                {
                    return incomingCall;
                }
            }
            return null;
        }

        private void StopAllCallsInternal()
        {
            foreach (IPhone phone in mPhones)
            {
                PhoneCall incomingCall = phone.IncomingCall;
                // Calls already in progress keep running. Only the others are stopped on the phone
                // that holds them and then aborted.
                if (incomingCall != null && !incomingCall.InProgress)
                {
                    phone.StopCall(incomingCall);
                    incomingCall.Abort(true);
                }
            }
        }
    }
}
