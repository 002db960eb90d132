/*
 * Builds one online dating message between two sims and exposes it to the check-messages dialog,
 * which knows the sims by their description ids. The constructor picks localization key names for
 * the subject and body from three flags: whether the message is a reply, whether it is positive,
 * and whether the sims already know each other. It then replaces those names with text localized
 * using both sims' genders. The sim description references are not saved, so after loading FixUp
 * must restore them before the name or thumbnail properties are read.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.UI.OnlineDating;

namespace Sims3.Gameplay.Utilities
{
	[Persistable]
	public class OnlineDatingMessage : CheckMessagesDialog.IOnlineDatingMessage
	{
		#region Attributes
		/// <summary>
		/// Only the two ids below are saved; these references are rebuilt by FixUp after loading.
		/// </summary>
		[Persistable(false)]
		SimDescription mFromSimDescription;
		[Persistable(false)]
		SimDescription mToSimDescription;
		ulong mFromSimDescriptionId;
		ulong mToSimDescriptionId;
		string mSubject = string.Empty;
		string mMessage = string.Empty;
		bool mAcceptable = false;
		bool mIsAccepted = false;

		static readonly string kReSubjectString = "ReSubjectString";
		static readonly string kSubjectString = "SubjectString";
		static readonly string kGoodReplyMessageString = "GoodReplyMessage";
		static readonly string kBadReplyMessageString = "BadReplyMessage";
		static readonly string kMessageString = "MessageString";
		static readonly string kAlreadyKnownMessageString = "AlreadyKnownMessage";

		private const string sLocalizationKey = "Gameplay/Utilities/OnlineDatingMessage:";

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + name, parameters);
		}

		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
		}

		/// <summary>
		/// Passes both sims' genders, sender first, matching the order of the two sims passed as
		/// parameters, so the localized text can be gendered for each of them.
		/// </summary>
		private static string LocalizeString(bool[] isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
		}

		public ulong OwnerId
		{
			get
			{
				return mFromSimDescriptionId;
			}
		}

		public string LocalizedName
		{
			get
			{
				return mFromSimDescription.FirstName;
			}
		}

		public ThumbnailKey ThumbKey
		{
			get
			{
				return mFromSimDescription.GetThumbnailKey(ThumbnailSize.Large, 0);
			}
		}

		public string LocalizedTitle
		{
			get
			{
				return mSubject;
			}
		}

		public string LocalizedText
		{
			get
			{
				return mMessage;
			}
		}

		public bool Acceptable
		{
			get
			{
				return mAcceptable;
			}
		}

		public bool Accepted
		{
			get
			{
				return mIsAccepted;
			}
		}
		#endregion

		private OnlineDatingMessage()
		{
		}

		public OnlineDatingMessage(SimDescription fromSimDesc, ulong toSimDescId, bool isReply, bool isPositive, bool alreadyKnown)
		{
			mFromSimDescription = fromSimDesc;
			mFromSimDescriptionId = mFromSimDescription.SimDescriptionId;
			mToSimDescriptionId = toSimDescId;

			mToSimDescription = SimDescription.Find(mToSimDescriptionId);
			// Only a positive message between sims who don't already know each other can be
			// accepted; an already-known message is never acceptable, even when positive.
			mAcceptable = isPositive && !alreadyKnown;

			// Subject and body first hold key names, which are swapped for localized text below.
			// For example, a positive reply gets ReSubjectString and GoodReplyMessage, and any
			// message with alreadyKnown gets AlreadyKnownMessage whatever the other flags are.
			mSubject = isReply ? kReSubjectString : kSubjectString;

			if(alreadyKnown)
				mMessage = kAlreadyKnownMessageString;
			else if(isReply)
				mMessage = isPositive ? kGoodReplyMessageString : kBadReplyMessageString;
			else
				mMessage = kMessageString;

			// The recipient must be found by its id here, since its gender and description are
			// both read.
			mSubject = LocalizeString(new bool[] { mFromSimDescription.IsFemale, mToSimDescription.IsFemale } , mSubject, mFromSimDescription, mToSimDescription);
			mMessage = LocalizeString(new bool[] { mFromSimDescription.IsFemale, mToSimDescription.IsFemale }, mMessage, mFromSimDescription, mToSimDescription);
		}

		public void AcceptRequest()
		{
			mIsAccepted = true;
			// Clearing Acceptable marks the request as used; the manager receives the recipient's
			// id first, then the sender's.
			mAcceptable = false;
			OnlineDatingManager.Instance.SimAcceptedDate(mToSimDescriptionId, mFromSimDescriptionId);
		}

		public void FixUp(SimDescription simDesc)
		{
			// The sender is passed in, while the recipient is looked up again from its saved id.
			mFromSimDescription = simDesc;
			mToSimDescription = SimDescription.Find(mToSimDescriptionId);
		}
	}
}
