/*
 * Passes UI requests for social features (walls, comments, likes, friends, searches, badges,
 * profile, entitlements, sharing) to SocialFeaturesEventSystem, and sends each completion back to
 * the UI callback that asked for it. Every request method first stores its callback in
 * mCallbackDictionary under the request's CR_FUNC_ID, and issues the call only if no callback is
 * already waiting under that id, so each id has at most one request in flight. Notify is the
 * listener entry point: it finds the callback by id, checks the result code, queues the callback
 * on the simulator as a one-shot object, and then removes the entry. The singleton registers
 * itself as a listener when it is first created. Local passport data and background images for HWA
 * and gift posts are handled by small helpers that keep no state.
 */
namespace Sims3.Gameplay.Passport
{
    public class ConnectedDialogModel : Sims3.UI.IConnectedDialogModel, ISocialFeaturesEventListener
    {
        // Fields
        private System.Collections.Generic.Dictionary<Sims3.SimIFace.CR_FUNC_ID, object> mCallbackDictionary;
        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        private static ConnectedDialogModel sSingleton;
        /// <summary>
        /// Upper limit on the number of posts asked for by RequestWallPosts, RequestSystemPosts and
        /// RequestInitialHWAs; it is marked Tunable and defaults to 60.
        /// </summary>
        [Sims3.SimIFace.Tunable]
        private uint MaxWallPosts = 60u;
        /// <summary>
        /// Set by SharePostToBothNetworks so that Notify expects two CRWALL_POST_POST2 results
        /// under one callback entry; Notify clears it when the result with param 2 arrives. It is
        /// static, while the callback dictionary is per instance.
        /// </summary>
        private static bool bShareToBothNetworks;
		
		/// <summary>
		/// Creates the model on first read. Because the constructor registers the listener, this
		/// first read is what starts notifications arriving here.
		/// </summary>
		public static ConnectedDialogModel Instance
		{
			get {
                if (sSingleton == null)
				{
                    sSingleton = new ConnectedDialogModel();
				}
				return sSingleton;
			}
		}
		
		private ConnectedDialogModel()
		{
			// Registration comes first, so Notify can be reached from this point on; the
			// dictionary is created on the next line.
			SocialFeaturesEventSystem.Instance.RegisterListener(this);
			this.mCallbackDictionary = new System.Collections.Generic.Dictionary<Sims3.SimIFace.CR_FUNC_ID, object>();
		}
		
		/// <summary>
		/// Unregisters from the event system only if that system still has an instance when the
		/// finalizer runs.
		/// </summary>
		~ConnectedDialogModel()
		{
			if (SocialFeaturesEventSystem.Instance != null)
			{
				SocialFeaturesEventSystem.Instance.UnregisterListener(this);
			}
		}
		
        // Methods
        public void Notify(uint functionID, uint result, long param)
        {
			// The raw id is cast once and used both to pick a branch and as the key for the Remove
			// after the switch. Apart from the early return in the POST_POST2 case, every path
			// reaches that Remove, even when the result stops the callback from running. For
			// example, a nonzero result for CRFRIEND_GET_FRIENDS drops the callback unrun and
			// frees the slot for a new request.
			Sims3.SimIFace.CR_FUNC_ID id = (Sims3.SimIFace.CR_FUNC_ID)functionID;
			switch (id)
			{
				// These four results run a parameterised callback with param, and only when result
				// is 0.
				case Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_GET_FRIENDS:
				case Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_SYSTEM_MESSAGE:
				case Sims3.SimIFace.CR_FUNC_ID.CRBILLING_GET_ENTITLEMENTS:
				case Sims3.SimIFace.CR_FUNC_ID.CRBADGES_GET_EARNED_BADGES:
					if ((result == 0u) && this.mCallbackDictionary.ContainsKey(id))
					{
						Sims3.SimIFace.Simulator.AddObject(new Sims3.UI.OneShotFunctionWithParams((Sims3.UI.FunctionWithParam)this.mCallbackDictionary[id], param));
					}
					break;
				
				// These two run the callback whatever the result.
				// SetGetWallAfterFilterChangeCallback registers the SET_FILTER entry without
				// sending any request of its own.
				case Sims3.SimIFace.CR_FUNC_ID.CRWALL_SET_FILTER:
				case Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_GET_FRIENDS_COMPLETE_COUNT:
					if (this.mCallbackDictionary.ContainsKey(id))
					{
						Sims3.SimIFace.Simulator.AddObject(new Sims3.UI.OneShotFunctionWithParams((Sims3.UI.FunctionWithParam)this.mCallbackDictionary[id], param));
					}
					break;
				
				// The invite callback takes no parameter and is queued whatever the result.
				case Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_INVITE_TO_BE_FRIEND:
					if (this.mCallbackDictionary.ContainsKey(id))
					{
						Sims3.SimIFace.Simulator.AddObject(new Sims3.UI.OneShotFunctionTask((Sims3.UI.Function)this.mCallbackDictionary[id]));
					}
					break;
				
				// These results run a parameterless Function, and only when result is 0; the cast
				// matches the Function callbacks that the request methods store under these ids.
				case Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_BLOCK_FRIEND:
				case Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_UNBLOCK_FRIEND:
				case Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_ACCEPT_FRIEND_INVITE:
				case Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_REJECT_FRIEND_INVITE:
				case Sims3.SimIFace.CR_FUNC_ID.CRWALL_LIKE_POST:
				case Sims3.SimIFace.CR_FUNC_ID.CRWALL_LIKE_COMMENT:
				case Sims3.SimIFace.CR_FUNC_ID.CRWALL_POST_POST:
				case Sims3.SimIFace.CR_FUNC_ID.CRWALL_DELETE_POST:
				case Sims3.SimIFace.CR_FUNC_ID.CRWALL_POST_COMMENT:
				case Sims3.SimIFace.CR_FUNC_ID.CRWALL_DELETE_COMMENT:
				case Sims3.SimIFace.CR_FUNC_ID.CRWALL_LIKE_SYSTEM_POST:
				case Sims3.SimIFace.CR_FUNC_ID.CRCROSSROADS_SET_CROSSROADSDESC:
				case Sims3.SimIFace.CR_FUNC_ID.CRPROFILE_GET_PROFILE:
				case Sims3.SimIFace.CR_FUNC_ID.CRBADGES_GET_BADGES:
					if ((result == 0u) && this.mCallbackDictionary.ContainsKey(id))
					{
						Sims3.SimIFace.Simulator.AddObject(new Sims3.UI.OneShotFunctionTask((Sims3.UI.Function)this.mCallbackDictionary[id]));
					}
					break;
				
				case Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_WALL:
				case Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_COMMENTS:
					// A failed wall or comments fetch breaks out here, so the waiting callback is
					// discarded unrun by the Remove below.
					if (result != 0u)
					{
						break;
					}
					// GET_WALL and GET_COMMENTS share one handler. Each result runs only the
					// callback stored under the id that arrived, and the Remove below clears
					// that same id.
					if ((id == Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_WALL) && this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_WALL))
					{
						Sims3.SimIFace.Simulator.AddObject(new Sims3.UI.OneShotFunctionWithParams((Sims3.UI.FunctionWithParam)this.mCallbackDictionary[Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_WALL], param));
					}
					else if ((id == Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_COMMENTS) && this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_COMMENTS))
					{
						Sims3.SimIFace.Simulator.AddObject(new Sims3.UI.OneShotFunctionWithParams((Sims3.UI.FunctionWithParam)this.mCallbackDictionary[Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_COMMENTS], param));
					}
					break;
				
				// Search has three outcomes: result 0 runs the callback with param; 24 shows a
				// localized invalid-search dialog and runs no callback; any other code does
				// nothing visible. In every case the entry is then removed.
				case Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_SEARCH_USER:
					if (result == 0u)
					{
						if (this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_SEARCH_USER))
						{
							Sims3.SimIFace.Simulator.AddObject(new Sims3.UI.OneShotFunctionWithParams((Sims3.UI.FunctionWithParam)this.mCallbackDictionary[Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_SEARCH_USER], param));
						}
					}
					else if (result == 24u)
					{
						// The dialog is shown right away from Notify rather than being queued
						// through Simulator.AddObject like the callbacks.
						Sims3.UI.ILocalizationModel localizationModel = Sims3.UI.Responder.Instance.LocalizationModel;
						Sims3.UI.SimpleMessageDialog.Show(localizationModel.LocalizeString("UI/Caption/SocialFeatures:FindFriendInvalidSearchTitle", new object[0]), localizationModel.LocalizeString("UI/Caption/SocialFeatures:FindFriendInvalidSearchBody", new object[0]));
					}
					break;
				
				// The download callback is queued only when result is exactly 27; result 0 does
				// not run it.
				case Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_GIFT_ASSET_DATA:
					if ((result == 27u) && this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_GIFT_ASSET_DATA))
					{
						Sims3.SimIFace.Simulator.AddObject(new Sims3.UI.OneShotFunctionWithParams((Sims3.UI.FunctionWithParam)this.mCallbackDictionary[Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_GIFT_ASSET_DATA], param));
					}
					break;
				
				// The callback receives a KeyValuePair of (result, param) and not bare param, so
				// it can tell the result code apart from the network value.
				case Sims3.SimIFace.CR_FUNC_ID.CRWALL_POST_POST2:
					if (!this.mCallbackDictionary.ContainsKey(id))
					{
						break;
					}
					// The cast to uint keeps only the low 32 bits of param for these comparisons.
					if (bShareToBothNetworks)
					{
						// The result with param 2 finishes the two-network share. The flag is
						// cleared and the callback gets param with bit 0 set, so 2 becomes 3. Only
						// this second result's code is passed on.
						if ((uint)param == 2u)
						{
							bShareToBothNetworks = false;
							System.Collections.Generic.KeyValuePair<uint, long> bothResult = new System.Collections.Generic.KeyValuePair<uint, long>(result, param | 1L);
							Sims3.SimIFace.Simulator.AddObject(new Sims3.UI.OneShotFunctionWithParams((Sims3.UI.FunctionWithParam)this.mCallbackDictionary[id], bothResult));
						}
						else if ((uint)param == 1u)
						{
							// The return skips the Remove after the switch, so the callback is
							// still registered when the param 2 result arrives. While the flag is
							// set, any param other than 1 or 2 falls through to the Remove with no
							// callback and leaves the flag set.
							return;
						}
					}
					else
					{
						// In single-network mode, result and param go to the callback unchanged,
						// whether or not the post succeeded.
						System.Collections.Generic.KeyValuePair<uint, long> singleResult = new System.Collections.Generic.KeyValuePair<uint, long>(result, param);
						Sims3.SimIFace.Simulator.AddObject(new Sims3.UI.OneShotFunctionWithParams((Sims3.UI.FunctionWithParam)this.mCallbackDictionary[id], singleResult));
					}
					break;
				
				// Ids with no case still reach the Remove; Dictionary.Remove just returns false
				// when the key is absent.
				default:
					break;
			}
			// Removing the entry is what lets the matching request method accept a new call for
			// this id.
			this.mCallbackDictionary.Remove(id);
		}
		
		/// <summary>
		/// Dropping every pending callback means later notifications find no entry and run nothing,
		/// and each request method will accept a new call at once. bShareToBothNetworks is not
		/// touched here.
		/// </summary>
		public void ClearSFEventQueue()
        {
            mCallbackDictionary.Clear();
			SocialFeaturesEventSystem.EmptyQueue();
        }
		
		/// <summary>
		/// Does nothing when offline or when a CRWALL_GET_WALL callback is already waiting; in both
		/// cases the new callback is never run. RequestStatus and RequestInitialHWAs use the same
		/// slot, so only one of the three can be waiting at a time. This version reads from offset
		/// 0, up to MaxWallPosts, from cache and server.
		/// </summary>
		public void RequestWallPosts(long nucleusID, Sims3.SimIFace.CROSSROADSWALLFILTERTYPE filter, Sims3.UI.FunctionWithParam callback)
		{
			if (Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet()) {
                if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_WALL)) {
                    this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_WALL, callback);
                    Sims3.Gameplay.SocialFeaturesEventSystem.Instance.GetWall(nucleusID, ((uint)0u), this.MaxWallPosts, ((uint)Sims3.SimIFace.CRWALLQUERYTYPE.WALLQUERY_CACHE_AND_SERVER), filter);
                }
			}
		}
		
		/// <summary>
		/// Only registers the callback; it fires on the next CRWALL_SET_FILTER notification,
		/// whatever that notification's result.
		/// </summary>
		public void SetGetWallAfterFilterChangeCallback(Sims3.UI.FunctionWithParam callback)
		{
			if (Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet()) {
                if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRWALL_SET_FILTER)) {
                    this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRWALL_SET_FILTER, callback);
				}
			}
		}
		
		/// <summary>
		/// Needs no connection check because it asks for a single post from the cache only, with
		/// the posts filter. It shares the GET_WALL slot with the other wall reads.
		/// </summary>
		public void RequestStatus(long nucleusID, Sims3.UI.FunctionWithParam callback)
		{
			if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_WALL))
			{
				this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_WALL, callback);
				Sims3.Gameplay.SocialFeaturesEventSystem.Instance.GetWall(nucleusID, ((uint)0u), ((uint)1u), ((uint)Sims3.SimIFace.CRWALLQUERYTYPE.WALLQUERY_CACHE_ONLY), Sims3.SimIFace.CROSSROADSWALLFILTERTYPE.CROSSROADSWALLFILTERTYPE_POSTS);
			}
		}
		
		/// <summary>
		/// Reads system posts from offset 0, up to MaxWallPosts, with the all filter; no connection
		/// check is made.
		/// </summary>
		public void RequestSystemPosts(long nucleusID, Sims3.UI.FunctionWithParam callback)
		{
			if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_SYSTEM_MESSAGE))
			{
				this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_SYSTEM_MESSAGE, callback);
				Sims3.Gameplay.SocialFeaturesEventSystem.Instance.GetSystemWall(nucleusID, 0, this.MaxWallPosts, Sims3.SimIFace.CROSSROADSSYSTEMWALLFILTERTYPE.CROSSROADSSYSTEMWALLFILTERTYPE_ALL);
			}
		}
		
		/// <summary>
		/// The callback runs only if the CRWALL_POST_POST result is 0.
		/// </summary>
		public void SendWallPost(long nucleusID, string postText, Sims3.UI.Function callback)
		{
			if (Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet()) {
                if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRWALL_POST_POST)) {
                    this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRWALL_POST_POST, callback);
					SocialFeaturesEventSystem.Instance.SendWallPost(nucleusID, postText);

					// Skill points are given when the post is sent, before any result comes back,
					// and only when EP09 is installed and there is a selected actor with a skill
					// manager. AddElement is called on the manager before points are added to the
					// same skill.
					if (Sims3.SimIFace.GameUtils.IsInstalled(Sims3.SimIFace.ProductVersion.EP09) && Sims3.Gameplay.Core.PlumbBob.SelectedActor != null && Sims3.Gameplay.Core.PlumbBob.SelectedActor.SkillManager != null)
					{
                        Sims3.Gameplay.Core.PlumbBob.SelectedActor.SkillManager.AddElement(Sims3.Gameplay.Skills.SkillNames.SocialNetworking);

                        Sims3.Gameplay.Core.PlumbBob.SelectedActor.SkillManager.AddSkillPoints(Sims3.Gameplay.Skills.SkillNames.SocialNetworking, Sims3.Gameplay.OnlineGiftingSystem.OnlineGiftingManager.kSocialNetworkingSkillFromOnlineSocializing);
					}
				}
			}
		}
		
		/// <summary>
		/// The comment, like and delete methods below follow the same pattern: do nothing when
		/// offline or when the same id is already pending, and otherwise register the callback and
		/// send. Their Function callbacks run only if the result is 0.
		/// </summary>
		public void SendComment(long nucleusID, long postId, string commentText, Sims3.UI.Function callback)
		{
			if (Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet()) {
                if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRWALL_POST_COMMENT)) {
                    this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRWALL_POST_COMMENT, callback);
					SocialFeaturesEventSystem.Instance.SendComment(nucleusID, postId, commentText);
				}
			}
		}
		
		/// <summary>
		/// Uses its own CRWALL_LIKE_COMMENT slot, separate from LikePost and LikeSystemPost, so a
		/// comment like and a post like can be pending together.
		/// </summary>
		public void LikeComment(long nucleusId, long postId, long commentId, Sims3.UI.Function callback)
		{
			if (Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet()) {
				if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRWALL_LIKE_COMMENT))
				{
					this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRWALL_LIKE_COMMENT, callback);
					SocialFeaturesEventSystem.Instance.LikeComment(nucleusId, postId, commentId);
				}
			}
		}
		
		public void LikePost(long nucleusId, long postId, Sims3.UI.Function callback)
		{
			if (Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet()) {
				if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRWALL_LIKE_POST))
				{
					this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRWALL_LIKE_POST, callback);
					SocialFeaturesEventSystem.Instance.LikePost(nucleusId, postId);
				}
			}
		}
		
		/// <summary>
		/// System-post likes have their own id and slot, CRWALL_LIKE_SYSTEM_POST.
		/// </summary>
		public void LikeSystemPost(long nucleusId, long postId, Sims3.UI.Function callback)
		{
			if (Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet()) {
				if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRWALL_LIKE_SYSTEM_POST))
				{
					this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRWALL_LIKE_SYSTEM_POST, callback);
					SocialFeaturesEventSystem.Instance.LikeSystemPost(nucleusId, postId);
				}
			}
		}
		
		/// <summary>
		/// Fetches up to 30 comments for one post under CRWALL_GET_COMMENTS; no connection check is
		/// made. Notify hands the callback the param value if the result is 0.
		/// </summary>
		public void GetIndividualPost(long nucleusId, long postId, Sims3.SimIFace.CROSSROADSWALLFILTERTYPE filter, Sims3.UI.FunctionWithParam callback)
		{
			if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_COMMENTS))
			{
				this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_COMMENTS, callback);
				Sims3.Gameplay.SocialFeaturesEventSystem.Instance.GetWallPostComments(nucleusId, postId, 30u);
			}
		}
		
		/// <summary>
		/// Uses the CRWALL_GET_WALL slot with the HWA filter, cache only and up to MaxWallPosts. It
		/// is silently skipped while any other wall read is waiting.
		/// </summary>
		public void RequestInitialHWAs(long nucleusId, Sims3.UI.FunctionWithParam callback)
		{
			if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_WALL))
			{
				this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_WALL, callback);
				Sims3.Gameplay.SocialFeaturesEventSystem.Instance.GetWall(nucleusId, ((uint)0u), this.MaxWallPosts, ((uint)Sims3.SimIFace.CRWALLQUERYTYPE.WALLQUERY_CACHE_ONLY), Sims3.SimIFace.CROSSROADSWALLFILTERTYPE.CROSSROADSWALLFILTERTYPE_HWA);
			}
		}
		
		/// <summary>
		/// The callback runs only if the delete result is 0.
		/// </summary>
		public void DeleteComment(long nucleusId, long postId, long commentId, Sims3.UI.Function callback)
		{
			if (Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet()) {
				if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRWALL_DELETE_COMMENT))
				{
					this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRWALL_DELETE_COMMENT, callback);
					SocialFeaturesEventSystem.Instance.DeleteComment(nucleusId, postId, commentId);
				}
			}
		}
		
		public void DeletePost(long nucleusId, long postId, Sims3.UI.Function callback)
		{
			if (Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet()) {
				if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRWALL_DELETE_POST))
				{
					this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRWALL_DELETE_POST, callback);
					SocialFeaturesEventSystem.Instance.DeletePost(nucleusId, postId);
				}
			}
		}
		
		/// <summary>
		/// Shares the CRWALL_POST_POST2 slot with SharePostToBothNetworks and does not set the
		/// flag, so the single-network branch in Notify handles its result.
		/// </summary>
		public void SharePostToSingleNetwork(long postID, Sims3.SimIFace.CRSOCIALNETWORKS network, Sims3.UI.FunctionWithParam callback)
		{
			if (Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet()) {
				if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRWALL_POST_POST2))
				{
					this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRWALL_POST_POST2, callback);
					SocialFeaturesEventSystem.Instance.PostToSocial(postID, network);
				}
			}
		}
		
		/// <summary>
		/// The flag is set before either PostToSocial call so that Notify already sees it for both
		/// results. The one callback entry stays registered through the first result and is used
		/// for the second.
		/// </summary>
		public void SharePostToBothNetworks(long postID, Sims3.UI.FunctionWithParam callback)
		{
			if (Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet())
			{
				if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRWALL_POST_POST2))
				{
					this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRWALL_POST_POST2, callback);
					bShareToBothNetworks = true;
					SocialFeaturesEventSystem.Instance.PostToSocial(postID, Sims3.SimIFace.CRSOCIALNETWORKS.CRSOCIALNETWORK_FACEBOOK);
					SocialFeaturesEventSystem.Instance.PostToSocial(postID, Sims3.SimIFace.CRSOCIALNETWORKS.CRSOCIALNETWORK_TWITTER);
				}
			}
		}
		
		public void RequestFriendsList(long nucleusID, uint startIndex, uint maxResults, Sims3.SimIFace.CRFRIENDSTATUS_SEARCH searchType, Sims3.SimIFace.CRFRIENDSEARCH_SORT_FILTER sortType, bool isAscending, Sims3.UI.FunctionWithParam callback)
		{
			if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_GET_FRIENDS))
			{
				this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_GET_FRIENDS, callback);
				// The uint arguments are cast to int, so values above int.MaxValue wrap to
				// negative numbers; for example 4294967295u becomes -1.
				Sims3.Gameplay.SocialFeaturesEventSystem.Instance.GetFriends(nucleusID, ((int)startIndex), searchType, ((int)maxResults), sortType, isAscending);
			}
		}
		
		/// <summary>
		/// The callback gets param only on result 0; result 24 shows the invalid-search dialog in
		/// Notify instead.
		/// </summary>
		public void RequestSearchUsersList(long nucleusID, string searchParams, bool isFriendSearch, Sims3.SimIFace.CRGAMES ep, uint pageNumber, uint totalUsersToFind, Sims3.SimIFace.CRFRIENDSEARCH_SORT_FILTER sortFilter, Sims3.SimIFace.CRFRIENDSEARCH_SORT_TYPE sortType, Sims3.UI.FunctionWithParam callback)
		{
			if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_SEARCH_USER))
			{
				this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_SEARCH_USER, callback);
				Sims3.Gameplay.SocialFeaturesEventSystem.Instance.GetUserSearchResults(nucleusID, searchParams, isFriendSearch, ep, pageNumber, totalUsersToFind, sortFilter, sortType);
			}
		}
		
		/// <summary>
		/// The count callback runs whatever the result code, unlike RequestFriendsList, whose
		/// callback needs result 0.
		/// </summary>
		public void RequestTotalNumFriends(long nucleusID, Sims3.SimIFace.CRFRIENDSTATUS_SEARCH searchFlag, Sims3.UI.FunctionWithParam callback)
		{
			if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_GET_FRIENDS_COMPLETE_COUNT))
			{
				this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_GET_FRIENDS_COMPLETE_COUNT, callback);
				Sims3.Gameplay.SocialFeaturesEventSystem.Instance.GetFriendCount(nucleusID, searchFlag);
			}
		}
		
		/// <summary>
		/// Block, unblock, accept and reject each have their own slot and run their callback only
		/// on result 0.
		/// </summary>
		public void BlockFriend(long idOfFriend, Sims3.UI.Function callback)
		{
			if (Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet())
			{
				if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_BLOCK_FRIEND))
				{
					this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_BLOCK_FRIEND, callback);
					SocialFeaturesEventSystem.Instance.BlockFriend(idOfFriend);
				}
			}
		}
		
		public void UnblockFriend(long idOfFriend, Sims3.UI.Function callback)
		{
			if (Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet()) {
				if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_UNBLOCK_FRIEND))
				{
					this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_UNBLOCK_FRIEND, callback);
					SocialFeaturesEventSystem.Instance.UnblockFriend(idOfFriend);
				}
			}
		}
		
		public void AcceptFriendRequest(long friendID, Sims3.UI.Function callback)
		{
			if (Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet()) {
				if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_ACCEPT_FRIEND_INVITE))
				{
					this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_ACCEPT_FRIEND_INVITE, callback);
					SocialFeaturesEventSystem.Instance.AcceptFriendInvite(friendID);
				}
			}
		}
		
		public void RejectFriendRequest(long friendID, Sims3.UI.Function callback)
		{
			if (Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet()) {
				if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_REJECT_FRIEND_INVITE))
				{
					this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_REJECT_FRIEND_INVITE, callback);
					SocialFeaturesEventSystem.Instance.RejectFriendInvite(friendID);
				}
			}
		}
		
		/// <summary>
		/// The invite callback is queued even when the invite fails, because Notify does not check
		/// the result for this id.
		/// </summary>
		public void InviteToBeFriend(long friendNucleusId, Sims3.UI.Function callback)
		{
			if (Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet()) {
				if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_INVITE_TO_BE_FRIEND))
				{
					this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRFRIEND_INVITE_TO_BE_FRIEND, callback);
					SocialFeaturesEventSystem.Instance.InviteToBeFriend(friendNucleusId);
				}
			}
		}
		
		/// <summary>
		/// The profile callback takes no parameter, so the caller must read the profile data some
		/// other way once it is called.
		/// </summary>
		public void RequestProfile(long nucleusID, uint numBadges, uint numRegGames, Sims3.UI.Function callback)
		{
			if (Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet()) {
				if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRPROFILE_GET_PROFILE))
				{
					this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRPROFILE_GET_PROFILE, callback);
					Sims3.Gameplay.SocialFeaturesEventSystem.Instance.GetProfile(nucleusID, numBadges, numRegGames);
				}
			}
		}
		
		/// <summary>
		/// No connection check is made; the callback gets param on result 0.
		/// </summary>
		public void RequestEntitlements(long nucleusID, Sims3.UI.FunctionWithParam callback)
		{
			if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRBILLING_GET_ENTITLEMENTS))
			{
				this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRBILLING_GET_ENTITLEMENTS, callback);
				Sims3.Gameplay.SocialFeaturesEventSystem.Instance.GetEntitlements(nucleusID);
			}
		}
		
		/// <summary>
		/// The callback runs only when Notify sees result 27 for CRWALL_GET_GIFT_ASSET_DATA.
		/// </summary>
		public void RequestDownloadSim(long nucleusID, long postID, Sims3.UI.FunctionWithParam callback)
		{
			if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_GIFT_ASSET_DATA))
			{
				this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRWALL_GET_GIFT_ASSET_DATA, callback);
				Sims3.Gameplay.SocialFeaturesEventSystem.Instance.DownloadSim(nucleusID, postID);
			}
		}
		
		/// <summary>
		/// The callback runs only if the update result is 0.
		/// </summary>
		public void SetCrossroadsDesc(long nucleusID, string bioText, Sims3.UI.Function callback)
		{
			if (Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet())
			{
				if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRCROSSROADS_SET_CROSSROADSDESC))
				{
					this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRCROSSROADS_SET_CROSSROADSDESC, callback);
					Sims3.Gameplay.SocialFeaturesEventSystem.Instance.SetCrossroadsDesc(nucleusID, bioText);
				}
			}
		}
		
		/// <summary>
		/// The callback gets param on result 0; startIndex and endIndex are passed through
		/// unchanged.
		/// </summary>
		public void RequestEarnedBadges(long nucleusID, uint startIndex, uint endIndex, Sims3.UI.FunctionWithParam callback)
		{
			if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRBADGES_GET_EARNED_BADGES))
			{
				this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRBADGES_GET_EARNED_BADGES, callback);
				Sims3.Gameplay.SocialFeaturesEventSystem.Instance.GetEarnedBadges(nucleusID, startIndex, endIndex);
			}
		}
		
		/// <summary>
		/// Takes a parameterless Function, unlike RequestEarnedBadges, and runs it only on result
		/// 0.
		/// </summary>
		public void RequestBadges(uint startIndex, uint numBadges, Sims3.UI.Function callback)
		{
			if (!this.mCallbackDictionary.ContainsKey(Sims3.SimIFace.CR_FUNC_ID.CRBADGES_GET_BADGES))
			{
				this.mCallbackDictionary.Add(Sims3.SimIFace.CR_FUNC_ID.CRBADGES_GET_BADGES, callback);
				Sims3.Gameplay.SocialFeaturesEventSystem.Instance.GetBadges(startIndex, numBadges);
			}
		}
		
		/// <summary>
		/// Delegates straight to LoadSaveManager with the profile name.
		/// </summary>
		public string LoadLocalPassportData(string profileNameToLoadFrom)
		{
			return Sims3.SimIFace.LoadSaveManager.LoadPassportData(profileNameToLoadFrom);
		}
		
		public void SaveLocalPassportData(string profileNameToSaveTo, string compiledXMLToSave)
		{
			// SavePassportData takes the data first and the profile name second, the opposite
			// order to this method's parameters.
			Sims3.SimIFace.LoadSaveManager.SavePassportData(compiledXMLToSave, profileNameToSaveTo);
		}
		
		/// <summary>
		/// Delegates to the Passport class's own check.
		/// </summary>
		public bool IsSimAwayInPassport()
		{
			return Passport.IsSimAwayInPassport();
		}
		
		public Sims3.SimIFace.ResourceKey GetHWAPostBackgroundImage(long postId, Sims3.SimIFace.CROSSROADSWALLPOSTTYPE postType)
		{
			// Builds a PNG resource name from "Posts_Ads_" plus a suffix. When the passport id is
			// 0, or the post type is neither kind of advertisement, the bare prefix is used. For
			// example, a custom advertisement whose challenge venue is GigBistro gives
			// "Posts_Ads_Bistro".
			uint passportIdFromPost = (uint)Sims3.SimIFace.SocialFeatures.Passport.GetPassportIdFromPost(postId);
			string text = "Posts_Ads_";
			if (passportIdFromPost != 0)
			{
				if (postType == Sims3.SimIFace.CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOSTTYPE_GAME_CUSTOM_ADVERTISEMENT || postType == Sims3.SimIFace.CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOSTTYPE_GAME_CUSTOM_ADVERTISEMENT_BACK)
				{
					Sims3.Gameplay.Careers.JobId venueForChallenge = Sims3.Gameplay.Passport.PassportChallenges.Instance.GetVenueForChallenge(passportIdFromPost);
					switch (venueForChallenge)
					{
						case Sims3.Gameplay.Careers.JobId.GigPark:
							text = text + "Park";
							break;
						case Sims3.Gameplay.Careers.JobId.GigBistro:
							text = text + "Bistro";
							break;
						case Sims3.Gameplay.Careers.JobId.GigHangout:
							text = text + "Hangout";
							break;
						case Sims3.Gameplay.Careers.JobId.GigPrivate:
							text = text + "Private";
							break;
						case Sims3.Gameplay.Careers.JobId.GigBigShow:
							text = text + "BigShow";
							break;
						// Venues not listed here fall back to the Park image.
						default:
							text += "Park";
							break;
					}
				}
				else if (postType == Sims3.SimIFace.CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOSTTYPE_GAME_MEDIA_ADVERTISEMENT)
				{
					// Careers other than the magician and performance artist ones fall back to the
					// Singer image, so any media advertisement always gets a suffix.
					Sims3.Gameplay.Careers.OccupationNames careerRequiredForChallenge = Sims3.Gameplay.Passport.PassportChallenges.Instance.GetCareerRequiredForChallenge(passportIdFromPost);
					if (careerRequiredForChallenge == Sims3.Gameplay.Careers.OccupationNames.MagicianCareer)
					{
						text += "Magician";
					}
					else if (careerRequiredForChallenge == Sims3.Gameplay.Careers.OccupationNames.PerformanceArtistCareer)
					{
						text += "Performer";
					}
					else
					{
						text += "Singer";
					}
				}
			}
			return Sims3.SimIFace.ResourceKey.CreatePNGKey(text, 0u);
		}
		
		public Sims3.UI.UIImage GetGiftPostBackgroundImage(long postId)
		{
			// Named gifts are matched first by exact string. Only when none of them match are the
			// post's object parameters read and parsed.
			string strGiftID = Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostGiftName(Sims3.SimIFace.SocialFeatures.Accounts.GetID(), postId);
			if (strGiftID == "EP07Box" || strGiftID == "PotionBox")
			{
				return Sims3.UI.UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("GiftPostPotionSurprise", 0u));
			}
			if (strGiftID == "BasicCarePackage")
			{
				return Sims3.UI.UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("CarePackagePost1", 0u));
			}
			if (strGiftID == "ComfortCarePackage")
			{
				return Sims3.UI.UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("CarePackagePost2", 0u));
			}
			if (strGiftID == "LuxuriousCarePackage")
			{
				return Sims3.UI.UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("CarePackagePost3", 0u));
			}
			// The parameters are split on '/', and only the first segment is used, as the gift
			// type.
			string[] array = Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostObjectParams(Sims3.SimIFace.SocialFeatures.Accounts.GetID(), postId).Split(new char[]
			{
				'/'
			});
			// Enum.Parse throws an ArgumentException when the segment is not an OnlineGiftTypeKey
			// name, and that includes an empty segment. The same parse runs again for each check
			// below.
			if ((Sims3.UI.OnlineGiftTypeKey)System.Enum.Parse(typeof(Sims3.UI.OnlineGiftTypeKey), array[0]) == Sims3.UI.OnlineGiftTypeKey.GiftPotionKnown)
			{
				return Sims3.UI.UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("GiftPostPotionKnown", 0u));
			}
			// MediaScoop and ImageBoost both map to the GiftPost_EP11 image; any other gift type
			// gets the generic GiftPost image.
			if ((Sims3.UI.OnlineGiftTypeKey)System.Enum.Parse(typeof(Sims3.UI.OnlineGiftTypeKey), array[0]) == Sims3.UI.OnlineGiftTypeKey.GiftMediaScoop)
			{
				return Sims3.UI.UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("GiftPost_EP11", 0u));
			}
			if ((Sims3.UI.OnlineGiftTypeKey)System.Enum.Parse(typeof(Sims3.UI.OnlineGiftTypeKey), array[0]) == Sims3.UI.OnlineGiftTypeKey.GiftMediaImageBoost)
			{
				return Sims3.UI.UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("GiftPost_EP11", 0u));
			}
			return Sims3.UI.UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("GiftPost", 0u));
		}
    }
}
