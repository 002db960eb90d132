/*
 * Runs a modal university enrollment picker. The household's eligible Sims sit in a source table,
 * and each Sim moved into the selected table gets an EnrollmentData record holding its degree,
 * course load, cost, aid and bonus credits. The degree combo box, course-load slider and two
 * term-length buttons edit the record of whichever selected row is highlighted, and every edit
 * reprices that record through UpdateFunds. Pricing keeps a running household balance by backing
 * out a record's old cost and aid before charging the new ones. The OK button is disabled while
 * that balance is negative, while no Sim is chosen, or while a chosen Sim already holds the picked
 * degree. Show builds the dialog, blocks in StartModal, and returns the records, term length and
 * total cost once Cancel or a confirmed OK ends it.
 */
using System;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Visa;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using System.Collections.Generic;

namespace Sims3.UI.View
{
    /// <summary>
    /// The constructor wires every control, and the handlers below share the two Sim lists, the
    /// highlighted Sim and the running balance. Teardown always goes through EndDialog, which stops
    /// the music, ends the modal loop and disposes the dialog.
    /// </summary>
    public class EnrollmentDialog : ModalDialog
    {
        #region Fields
        /// <summary>
        /// Set only by ConfirmAccept after the player confirms. Cancel sets it to null explicitly,
        /// so any exit without confirmation leaves callers with null.
        /// </summary>
        private List<IEnrollmentData> mResult;
        private Window mDisableSourceWin;
        /// <summary>
        /// Holds the bonus-credit icon and tooltip that UpdateCreditIcon sets for the highlighted
        /// Sim and its chosen degree.
        /// </summary>
        private Window mCreditIconWin;
        private Button mOkayButton;
        private Button mCloseButton;
        /// <summary>
        /// Layout name and export index handed to the ModalDialog base constructor to load this
        /// dialog's window.
        /// </summary>
        const string kLayoutName = "Enrollment";
        private const int kWinExportID = 1;
        /// <summary>
        /// Lists the eligible Sims not yet chosen, with DualPaneSimPicker row controllers; rows are
        /// rebuilt from scratch on every move between tables.
        /// </summary>
        private TableContainer mSourceTable;
        /// <summary>
        /// Holds one EnrollmentDialogRowController per chosen Sim. Every lookup by Sim scans these
        /// rows, so the table is also where the enrollment records live while the dialog is open.
        /// </summary>
        private TableContainer mSelectedTable;
        private Button mLeftArrow;
        private Button mRightArrow;
        private Text mHouseholdFundsTxt;
        private Text mTuitionFundsTxt;
        private Text ProgressBarTxt;
        /// <summary>
        /// A combo position i is read as degree value i + 1 by OnDegreeChange,
        /// OnTermLengthButtonClick and OnSelectionChanged.
        /// </summary>
        private ComboBox mDegreeCombo;
        /// <summary>
        /// Its value is the course load of the highlighted Sim. It multiplies into both the tuition
        /// cost and the extra credits shown on the bonus bar.
        /// </summary>
        private Slider mCourseLoadSldr;
        /// <summary>
        /// The main bar shows credits already earned as a fraction of the credits required. The
        /// bonus bar adds the credits the chosen load and term could earn. Both run from 0 to 1.
        /// </summary>
        private FillBarController mFillBarConrol;
        private FillBarController mBonusFillBarConrol;

        /// <summary>
        /// The Sim the dialog was opened for. Relationship text is phrased relative to this Sim,
        /// and its FamilyFunds is the base the tuition total is measured against.
        /// </summary>
        private SimDescription mCurrentActor;
        /// <summary>
        /// Both lists hold the same SimPickerInfo instances, so Contains and Remove match by
        /// reference. The order of mSelectedSims is also the row order of the selected table.
        /// </summary>
        private List<PhoneSimPicker.SimPickerInfo> mSims;
        private List<PhoneSimPicker.SimPickerInfo> mSelectedSims;

        /// <summary>
        /// Running balance: the starting funds minus the net outlay (cost minus aid) of every
        /// priced Sim. A reprice first adds back the record's old cost, then removes its old aid,
        /// and then UpdateFunds charges the new figures.
        /// </summary>
        int mHouseholdFunds;
        /// <summary>
        /// Snapshot of the family funds when the dialog opens. The household funds text normally
        /// keeps showing this figure, while the tuition text shows how far the running balance has
        /// moved from it.
        /// </summary>
        int mStartHouseholdFunds;
        private Text mAreaOfStudy;
        private Text mDegreeDescription;
        private Text mCourseLoadTxt;
        /// <summary>
        /// Description of the Sim on the highlighted selected row, set in OnSelectionChanged. The
        /// slider and degree handlers reprice only this Sim's record.
        /// </summary>
        private object mSelectedSimDesc;
        /// <summary>
        /// Zero means no enrollment loop is playing. The start and stop helpers test it, so a
        /// second start or stop does nothing.
        /// </summary>
        private uint mEnrollmentAudioHandle;
        #endregion

        #region Constructor
        /// <summary> constructor
        /// </summary>
        public EnrollmentDialog(SimDescription simDesc)
            : base(kLayoutName, kWinExportID, true, ModalDialog.PauseMode.PauseSimulator, null)
        {
            // All setup depends on the base class having loaded the layout. Without a window, no
            // controls are fetched and no handlers are attached.
            if (mModalDialogWindow != null)
            {
                ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;

                mCurrentActor = simDesc;
                
                mSims = new List<PhoneSimPicker.SimPickerInfo>();
                mSelectedSims = new List<PhoneSimPicker.SimPickerInfo>();

                GreyedOutTooltipCallback reason = null;
                foreach (SimDescription description in simDesc.Household.SimDescriptions)
                {
                    // A household member is offered only if it is a young adult or older, is not
                    // an NPC roommate, and can trigger travel to the university world. The reason
                    // callback is passed by ref but is not read afterwards.
                    if (description.YoungAdultOrAbove && !Household.RoommateManager.IsNPCRoommate(description) 
                        && TravelUtil.CanSimTriggerTravelToUniversityWorld(description.CreatedSim, ref reason))
                    {
                        // Each picker entry is built relative to the opening Sim, so a row's
                        // relationship label describes how that member relates to the actor.
                        PhoneSimPicker.SimPickerInfo info = CreateSimPickerInfo(simDesc, description);

                        mSims.Add(info);
                        // The opening Sim starts out selected only if it passed the filter above.
                        // Otherwise the selected table opens empty and OK stays disabled.
                        if (description == simDesc)
                        {
                            mSelectedSims.Add(info);
                        }
                    }
                }

                mDisableSourceWin = mModalDialogWindow.GetChildByID((uint)ControlIds.kDisabledSourceWin, true) as Window;
                mCreditIconWin = mModalDialogWindow.GetChildByID((uint)ControlIds.kCreditAwardIcon, true) as Window;

                mOkayButton = mModalDialogWindow.GetChildByID((uint)ControlIds.kOKAY_BUTTON, true) as Button;
                mOkayButton.Click += OnOkayButtonClick;
                mCloseButton = mModalDialogWindow.GetChildByID((uint)ControlIds.kCANCEL_BUTTON, true) as Button;
                mCloseButton.Click += OnCloseButtonClick;

                mLeftArrow = mModalDialogWindow.GetChildByID((uint)ControlIds.kLeftArrow, true) as Button;
                mLeftArrow.Click += OnArrowClick;
                mRightArrow = (mModalDialogWindow.GetChildByID((uint)(ControlIds.kRightArrow), true) as Button);
                mRightArrow.Click += OnArrowClick;

                mDegreeCombo = mModalDialogWindow.GetChildByID((uint)ControlIds.kDegreeComboBox, true) as ComboBox;
                // The combo and slider stay disabled until a selected-table row is highlighted;
                // OnSelectionChanged turns them on.
                mDegreeCombo.Enabled = false;

                mSelectedTable = mModalDialogWindow.GetChildByID((uint)ControlIds.kinviteeTable, true) as TableContainer;
                mSelectedTable.ItemDoubleClicked += OnGridDoubleClicked;
                mSelectedTable.SelectionChanged += OnSelectionChanged;
                mSelectedTable.Sortable = false;

                mSourceTable = mModalDialogWindow.GetChildByID((uint)ControlIds.kGoingToUnivTable, true) as TableContainer;
                mSourceTable.ItemDoubleClicked += OnGridDoubleClicked;
                mSourceTable.SelectionChanged += OnSelectionChanged;
                mSourceTable.Sortable = false;

                mCourseLoadSldr = mModalDialogWindow.GetChildByID((uint)ControlIds.kCourseLoadSlider, true) as Slider;
                mCourseLoadSldr.SliderValueChange += OnCourseLoadSliderChanged;
                // The default load is one course. OnSelectionChanged overwrites it with the
                // highlighted record's load.
                mCourseLoadSldr.Value = 1;
                mCourseLoadSldr.Enabled = false;

                mCourseLoadTxt = mModalDialogWindow.GetChildByID((uint)ControlIds.kCourseLoadLenTxt, true) as Text;

                mTermLengthButtons[0] = (mModalDialogWindow.GetChildByID((uint)ControlIds.kTermLengthButton1, true) as Button);
                mTermLengthButtons[1] = (mModalDialogWindow.GetChildByID((uint)ControlIds.kTermLengthButton2, true) as Button);

                mTermLengthButtons[0].Click += OnTermLengthButtonClick;
                mTermLengthButtons[1].Click += OnTermLengthButtonClick;

                mTermLen = (int)AcademicCareer.GlobalTermLength;
                // A global term length outside 1 to 4 falls back to one term.
                if ((mTermLen <= 0) || (mTermLen >= 5))
                {
                    mTermLen = 1;
                }

                if (mTermLen == 2)
                {
                    mTermLengthButtons[0].Selected = false;
                    mTermLengthButtons[1].Selected = true;
                    mCourseLoadTxt.Caption = localizationModel.LocalizeString("Ui/Tooltip/Enrollment:CourseLoadTwoTerm");
                }
                else
                {
                    // Every value other than 2, including 3 and 4, ends up as a one-term setting
                    // with the first button selected.
                    mTermLen = 1;
                    mTermLengthButtons[1].Selected = false;
                    mTermLengthButtons[0].Selected = true;
                    mCourseLoadTxt.Caption = localizationModel.LocalizeString("Ui/Tooltip/Enrollment:CourseLoadOneTerm");
                }

                mHouseholdFundsTxt = mModalDialogWindow.GetChildByID((uint)ControlIds.kHouseholdFundsText, true) as Text;
                mHouseholdFunds = simDesc.FamilyFunds;
                // Both balances start equal, so the tuition text first shows 0 in red. It turns
                // blue only when aid exceeds cost and the balance rises above the start, for
                // example a start of 10000 and a balance of 10500 shows 500 in blue.
                mStartHouseholdFunds = simDesc.FamilyFunds;
                mHouseholdFundsTxt.Caption = UIUtils.FormatMoney(mStartHouseholdFunds);

                mFillBarConrol = (mModalDialogWindow.GetChildByID((uint)ControlIds.kFillBarControllerID, true) as FillBarController);
                // Both bars start empty over a 0 to 1 range; UpdateDegreeProgressBar later fills
                // them with fractions of the required credits.
                mFillBarConrol.Initialize(0.0f, 1.0f, 0.0f);

                mBonusFillBarConrol = (mModalDialogWindow.GetChildByID((uint)ControlIds.kBonusFillBarControllerID, true) as FillBarController);
                mBonusFillBarConrol.Initialize(0.0f, 1.0f, 0.0f);

                mAreaOfStudy = mModalDialogWindow.GetChildByID((uint)ControlIds.kAreaofStudyforSimTextBox, true) as Text;
                mDegreeDescription = mModalDialogWindow.GetChildByID((uint)ControlIds.kDegreeDescriptionTextBox, true) as Text;

                mTuitionFundsTxt = mModalDialogWindow.GetChildByID((uint)ControlIds.kTutionFundsText, true) as Text;
                int cost = mCurrentActor.FamilyFunds - mHouseholdFunds;
                mTuitionFundsTxt.Caption = UIUtils.FormatMoney(System.Math.Abs(cost));
                mTuitionFundsTxt.TextColor = ((cost < 0) ? EnrollmentDialog.BLUE : EnrollmentDialog.RED);

                ProgressBarTxt = mModalDialogWindow.GetChildByID((uint)ControlIds.kProgressBarText, true) as Text;
                ProgressBarTxt.Caption = "";

                // Walks the degree values from Undefined up to 6 and adds a name only for values
                // with static data, so combo positions follow just those degrees.
                mDegreeCombo.ValueList.Clear();
                // populate list with academic degree choices
                for (AcademicDegreeNames aName = AcademicDegreeNames.Undefined; (ulong)aName < 7; ++aName)
                {
                    AcademicDegreeStaticData aData = AcademicDegreeManager.GetStaticElement((ulong)aName);
                    if (aData != null)
                    {
                        mDegreeCombo.ValueList.Add(aData.DegreeName, null);
                    }
                }

                // Subscribed only after the list is filled, so filling the combo never reaches
                // OnDegreeChange.
                mDegreeCombo.SelectionChange += OnDegreeChange;

                // set default description for the HUD panel
                AcademicDegreeStaticData currData =
                    AcademicDegreeManager.GetStaticElement(AcademicDegreeNames.Business);
                // Until a Sim is highlighted, the description box shows the Business degree text.
                Window descriptionText = mModalDialogWindow.GetChildByID((uint)ControlIds.kDegreeDescriptionTextBox, true) as Text;
                descriptionText.Caption = localizationModel.LocalizeString(currData.DegreeDescKey);

                mModalDialogWindow.CenterInParent();

                // Both tables start empty; the Repopulate methods then build rows from mSims and
                // mSelectedSims.
                mSourceTable.Flush();
                mSelectedTable.Flush();

                RepopulateSourceTable();
                // Builds the selected rows and prices each chosen Sim through UpdateFunds, which
                // charges the running balance.
                RepopulateSelectedSimTable();

                // Highlights the first selected row and calls the selection handler directly, so
                // the combo, slider, bars and credit icon load that Sim's record. If the table is
                // empty, the handler only disables the left arrow.
                mSelectedTable.SelectedItem = 0;
                OnSelectionChanged(mSelectedTable, null);

                StartEnrollmentMusic();
                mModalDialogWindow.Visible = true;
                // Makes OK the dialog's default button.
                SelectedID = (uint)ControlIds.kOKAY_BUTTON;
            }
        }

        /// <summary>
        /// Clears both tables and always returns true, so EndDialog always goes on to stop the
        /// music, end the modal loop and dispose.
        /// </summary>
        protected override bool OnEnd(uint endID)
        {
            mSourceTable.Clear();
            mSelectedTable.Clear();

            return true;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The enrollment records in selected-table order after a confirmed OK; null after Cancel
        /// or before confirmation.
        /// </summary>
        public List<IEnrollmentData> Result
        {
            get
            {
                return mResult;
            }
        }

        /// <summary>
        /// Current slider load, read by the short UpdateFunds overload.
        /// </summary>
        private uint CourseLoad
        {
            get
            {
                return mCourseLoad;
            }
        }

        private Text AreaOfStudy
        {
            get { return mAreaOfStudy; }
            set { mAreaOfStudy = value; }
        }

        /// <summary>
        /// Starts at -1 and becomes the sum of CostPerSim plus ScholarshipAmountPerSim over all
        /// rows on confirm. Because CostPerSim is stored negative, a cost of 3000 with 1000 of aid
        /// adds -2000.
        /// </summary>
        private int TotalCost
        {
            get { return mTotalCost; }
            set { mTotalCost = value; }
        }

        /// <summary>
        /// Always 1 or 2: the constructor maps the global setting to one of these, and the buttons
        /// set it to button index plus one.
        /// </summary>
        private int TermLen
        {
            get { return mTermLen; }
        }
        #endregion

        #region displayDlgs
        /// <summary>
        /// Returns null with both outputs set to zero when the actor has no household. Otherwise it
        /// blocks in StartModal until the dialog ends, then reads the term length, total cost and
        /// result. After Cancel the result is null and the total cost is still -1.
        /// </summary>
        public static List<IEnrollmentData> Show(SimDescription actor, out int TermLen, out int totalCost)
        {
            if (actor.Household == null)
            {
                TermLen = 0;
                totalCost = 0;
                return null;
            }

            using (EnrollmentDialog dlg = new EnrollmentDialog(actor))
            {
                dlg.StartModal();

                TermLen = dlg.TermLen;
                totalCost = dlg.TotalCost;

                return dlg.Result;
            }
        }
        #endregion

        /// <summary>
        /// Window IDs inside the layout. kPossiblesTable and kGoingToUnivTable share one value, so
        /// both name the table this class uses as its source table.
        /// </summary>
        private enum ControlIds : uint
        {
            kinviteeTable = 0x5EF6BD0,      // invitee
            kOKAY_BUTTON = 0x5EF6BD1,       // OK button
            kCANCEL_BUTTON = 0x5EF6BD2,     // Cancel button             
            kPossiblesTable = 0x5EF6BD3,    // All
            kLeftArrow = 0x5EF6BD4,         // left arrow button
            kRightArrow = 0x5EF6BD5,        // right arrow button
            kAllFilter = 0x5EF6BD6,         // All filter
            kFriendsFilter = 0x5EF6BD7,     // friends filter
            kCoworkerFilter = 0x5EF6BD8,    // coworker filter
            kDisabledSourceWin = 0x5EF6BD9, // window used to disable source
            kGoingToUnivTable = 0x5EF6BD3,
            kHouseholdFundsText = 0xE55BCB0,
            kTutionFundsText = 0xEBCC010,
            kDegreeComboBox = 0xE55EB40,
            kSimGoingToUnivTable = 0xE574970,
            kCourseLoadSlider = 0xE5C5F00,
            kFillBarControllerID = 0xE5F0040,
            kBonusFillBarControllerID = 0xEB213B0,
            kAreaofStudyforSimTextBox = 0xE61AF40,
            kDegreeDescriptionTextBox = 0xE7BDC60,
            kTermLengthButton1 = 0xE7BD7A0,
            kTermLengthButton2 = 0xE7BD7A1,
            kProgressBarText = 0xEBCC7B0,
            kCreditAwardIcon = 0xEBDB8D0,
            kCourseLoadLenTxt = 0xEC20670,
        }

        /// <summary>
        /// Index 0 is the one-term button and index 1 the two-term button. OnTermLengthButtonClick
        /// sets mTermLen to the clicked index plus one.
        /// </summary>
        private Button[] mTermLengthButtons = new Button[2];
        /// <summary>
        /// Course load for the highlighted Sim. The selection and slider handlers keep it equal to
        /// the slider value.
        /// </summary>
        private uint mCourseLoad = 1;
        private int mTermLen = 1;
        /// <summary>
        /// -1 marks that no confirmed total has been computed; Show hands this value back when the
        /// dialog is cancelled.
        /// </summary>
        private int mTotalCost = -1;
        private string sEnrollmentAudioLoop = "sting_ep9_enroll_loop";
        /// <summary>
        /// Six icon names indexed by degree value minus one in UpdateCreditIcon, so degree value 1
        /// picks the first entry. The full-credit array below uses the same order.
        /// </summary>
        public string[] PartialScholarshipCreditsIconName = { "w_credits_low_business", "w_credits_low_technology", "w_credits_low_science",
"w_credits_low_fine_arts", "w_credits_low_communication", "w_credits_low_phys_ed" };
        
        public string[] FullScholarshipCreditsIconName = { "w_credits_high_business", "w_credits_high_technology", "w_credits_high_science",
"w_credits_high_fine_arts", "w_credits_high_communication", "w_credits_high_phys_ed" };

        /// <summary>
        /// The tuition total is red when the household pays and blue when it gains. A row's cost
        /// cell is red when CostPerSim is negative, and its aid cell is blue only for a positive
        /// amount.
        /// </summary>
        private static Sims3.SimIFace.Color BLUE = new Sims3.SimIFace.Color(11, 36, 110);
        private static Sims3.SimIFace.Color RED = new Sims3.SimIFace.Color(255, 0, 0);

        // Static methods
        #region Static Methods
        public class EnrollmentDialogRowController
        {
            /// <summary>
            /// Icon for Full Scholarship
            /// </summary>
            [Tunable, TunableCommentAttribute("Icon name for Full Scholarship")]
            public static string kFullScholarshipIconName = "w_scholarship_full";

            /// <summary>
            /// Icon for Partial Scholarship
            /// </summary>
            [Tunable, TunableCommentAttribute("Icon name for Partial Scholarship")]
            public static string kPartialScholarshipIconName = "w_scholarship_partial";

            /// <summary>
            /// Icon for Honors Scholarship
            /// </summary>
            [Tunable, TunableCommentAttribute("Icon name for Honors Scholarship")]
            public static string kHonorsScholarshipIconName = "w_scholarship_honors";

            /// <summary>
            /// Icon for No Scholarship
            /// </summary>
            [Tunable, TunableCommentAttribute("Icon name for No Scholarship")]
            public static string kNoneScholarshipIconName = "moodlet_brainfreeze";

            /// <summary>
            /// Icon for Grant
            /// </summary>
            [Tunable, TunableCommentAttribute("Icon name for Grant")]
            public static string kGrantIconName = "w_need_based_grant";
            #region Fields
            /// <summary>
            /// The row whose cells this controller fills. The Cost, Scholarship and AidType setters
            /// reach the cells through it by position.
            /// </summary>
            private TableRow mRow;
            private TableContainer mTable;
            private PhoneSimPicker.SimPickerInfo mInfo;
            private bool mIsEnabled = true;
            public TableTextController mTextControlSimName;
            /// <summary>
            /// The cost cell's controller. The dialog's reprice handlers set its Color directly and
            /// its text through the Cost setter.
            /// </summary>
            public TableTextController mTextControlCost;
            /// <summary>
            /// The record shown by this row. The dialog reads and edits it in place, so changes to
            /// it persist across selection changes.
            /// </summary>
            private EnrollmentData mEnrollmentData;
            #endregion

            #region Constructor
            /// <summary>
            /// Builds three cells in a fixed order: name with thumbnail, aid icon with amount, and
            /// cost. The Cost and Scholarship setters depend on that order, since they read
            /// controllers[2] and controllers[1].
            /// </summary>
            public EnrollmentDialogRowController(TableRow row, TableContainer table, PhoneSimPicker.SimPickerInfo info, EnrollmentData enrollmentData)
            {
                mEnrollmentData = enrollmentData;
                mRow = row;
                mTable = table;
                mInfo = info;

                List<CellController> controllers = mRow.CellControllers;
                List<WindowBase> windows = mRow.CellWindows;

                TableThumbAndTextController simNameCellInfo = new TableThumbAndTextController(windows[0]);
                controllers.Add(simNameCellInfo);

                simNameCellInfo.ImageSize = 40; // the Sim pic size
                string simName = Responder.Instance.LocalizationModel.LocalizeString(
                        "Ui/Caption/ObjectPicker:FirstLastName", info.FirstName, info.LastName);
                simNameCellInfo.Entry = simName;
                simNameCellInfo.Thumbnail = mInfo.Thumbnail;

                //Add Scholarship Icon Here
                TableThumbAndTextController simScholarshipCellInfo = new TableThumbAndTextController(windows[1]);
                // Starts with no icon. The None branch below leaves it that way and sets only a
                // tooltip.
                simScholarshipCellInfo.Thumbnail = ThumbnailKey.kInvalidThumbnailKey;

                // Each aid type picks a PNG, named by the matching tunable icon field, from the
                // expansion's resource group, and sets the matching localized tooltip on the
                // second cell window.
                switch (enrollmentData.FinancialAidType)
                {
                    case FinancialAidtype.FullScholarship:
                        {
                            simScholarshipCellInfo.Thumbnail = new ThumbnailKey(ResourceKey.CreatePNGKey(kFullScholarshipIconName,
                                ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9)), ThumbnailSize.Medium);
                            windows[1].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/Enrollment:FullScholarship");
                        }
                        break;
                    case FinancialAidtype.Grant:
                        {
                            simScholarshipCellInfo.Thumbnail = new ThumbnailKey(ResourceKey.CreatePNGKey(kGrantIconName,
                                ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9)), ThumbnailSize.Medium);
                            windows[1].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/Enrollment:Grant");
                        }
                        break;
                    case FinancialAidtype.HonorsScholarship:
                        {
                            simScholarshipCellInfo.Thumbnail = new ThumbnailKey(ResourceKey.CreatePNGKey(kHonorsScholarshipIconName,
                                ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9)), ThumbnailSize.Medium);
                            windows[1].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/Enrollment:HonorsScholarship");
                        }
                        break;
                    case FinancialAidtype.PartialScholarship:
                        {
                            simScholarshipCellInfo.Thumbnail = new ThumbnailKey(ResourceKey.CreatePNGKey(kPartialScholarshipIconName,
                                ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9)), ThumbnailSize.Medium);
                            windows[1].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/Enrollment:PartialScholarship");
                        }
                        break;
                    case FinancialAidtype.None:
                    default:
                        windows[1].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/Enrollment:None");
                        break;
                }

                // The aid amount is shown for every type; it is 0 when no aid applies.
                simScholarshipCellInfo.Entry = UIUtils.FormatMoney(enrollmentData.ScholarshipAmountPerSim);
                controllers.Add(simScholarshipCellInfo);

                TableTextController simCostCellInfo = new TableTextController(windows[2]);
                controllers.Add(simCostCellInfo);
                mTextControlCost = simCostCellInfo;

                // CostPerSim arrives negative from UpdateFunds, so a priced row shows red. The
                // text shows the absolute value, so -2400 displays as 2400.
                int cost = enrollmentData.CostPerSim;
                simCostCellInfo.Color = ((cost < 0) ? EnrollmentDialog.RED : EnrollmentDialog.BLUE);
                this.Cost = UIUtils.FormatMoney(System.Math.Abs(cost));
            }
            #endregion

            #region Properties
            public PhoneSimPicker.SimPickerInfo Info
            {
                get { return mInfo; }
            }

            /// <summary>
            /// Enables or disables every cell window and every thumbnail cell of the row together.
            /// </summary>
            public bool Enabled
            {
                get { return mIsEnabled; }
                set
                {
                    mIsEnabled = value;

                    foreach (WindowBase w in mRow.CellWindows)
                    {
                        w.Enabled = mIsEnabled;
                    }

                    foreach (CellController c in mRow.CellControllers)
                    {
                        TableThumbAndTextController thumbCell = c as TableThumbAndTextController;
                        if (thumbCell != null)
                        {
                            thumbCell.Enabled = mIsEnabled;
                        }
                    }
                }
            }

            public EnrollmentData EnrollmentData
            {
                get { return mEnrollmentData; }
            }

            /// <summary>
            /// Writes preformatted text to the third cell, and does nothing if that cell's
            /// controller is not a text controller.
            /// </summary>
            public string Cost
            {
                set
                {
                    List<CellController> controllers = mRow.CellControllers;

                    TableTextController tableController = controllers[2] as TableTextController;
                    if (tableController != null)
                    {
                        tableController.Entry = value;
                    }
                }
            }

            /// <summary>
            /// Formats the amount into the second cell, colored blue when positive and red for zero
            /// or less.
            /// </summary>
            public int Scholarship
            {
                set
                {
                    List<CellController> controllers = mRow.CellControllers;

                    TableThumbAndTextController tableController = controllers[1] as TableThumbAndTextController;
                    if (tableController != null)
                    {
                        tableController.Entry = UIUtils.FormatMoney(value);
                        tableController.Color = ((value > 0) ? EnrollmentDialog.BLUE : EnrollmentDialog.RED);
                    }
                }
            }

            /// <summary>
            /// Repeats the constructor's icon and tooltip choice for a changed aid type. For None
            /// only the tooltip changes, and the icon set earlier stays.
            /// </summary>
            public FinancialAidtype AidType
            {
                set
                {
                    List<WindowBase> windows = mRow.CellWindows;
                    List<CellController> controllers = mRow.CellControllers;

                    TableThumbAndTextController controllerSim = controllers[1] as TableThumbAndTextController;

                    if (controllerSim != null)
                    {
                        switch (value)
                        {
                            case FinancialAidtype.FullScholarship:
                                {
                                    controllerSim.Thumbnail = new ThumbnailKey(ResourceKey.CreatePNGKey(kFullScholarshipIconName,
                                        ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9)), ThumbnailSize.Medium);
                                    windows[1].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/Enrollment:FullScholarship");
                                }
                                break;
                            case FinancialAidtype.Grant:
                                {
                                    controllerSim.Thumbnail = new ThumbnailKey(ResourceKey.CreatePNGKey(kGrantIconName,
                                        ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9)), ThumbnailSize.Medium);
                                    windows[1].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/Enrollment:Grant");
                                }
                                break;
                            case FinancialAidtype.HonorsScholarship:
                                {
                                    controllerSim.Thumbnail = new ThumbnailKey(ResourceKey.CreatePNGKey(kHonorsScholarshipIconName,
                                        ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9)), ThumbnailSize.Medium);
                                    windows[1].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/Enrollment:HonorsScholarship");
                                }
                                break;
                            case FinancialAidtype.PartialScholarship:
                                {
                                    controllerSim.Thumbnail = new ThumbnailKey(ResourceKey.CreatePNGKey(kPartialScholarshipIconName,
                                        ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9)), ThumbnailSize.Medium);
                                    windows[1].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/Enrollment:PartialScholarship");
                                }
                                break;
                            case FinancialAidtype.None:
                            default:
                                windows[1].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/Enrollment:None");
                                break;
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Per-Sim enrollment record returned through Result. CostPerSim holds the negated gross
        /// cost and ScholarshipAmountPerSim the aid, so their sum is the household's net change,
        /// for example -3000 + 1000 = -2000.
        /// </summary>
        public class EnrollmentData : IEnrollmentData
        {
            private ISimDescription mSimDesc;
            private ulong mAcademicDegreeName;
            private string mAcademicDegreeText;
            private int mCostPerSim;
            private int mScholarshipAmount;
            private uint mCourseLoad;
            private FinancialAidtype mFinancialAidType;
            private CreditAwardtype mCreditsAwardType;
            private int mCreditsAwarded;

            public ISimDescription EnrollingSimDesc
            {
                get { return mSimDesc; }
                set { mSimDesc = value; }
            }

            public ulong AcademicDegreeName
            {
                get { return mAcademicDegreeName; }
                set { mAcademicDegreeName = value; }
            }

            public string AcademicDegreeText
            {
                get { return mAcademicDegreeText; }
                set { mAcademicDegreeText = value; }
            }

            public int CostPerSim
            {
                get { return mCostPerSim; }
                set { mCostPerSim = value; }
            }

            public int ScholarshipAmountPerSim
            {
                get { return mScholarshipAmount; }
                set { mScholarshipAmount = value; }
            }

            public int CreditsAwardedPerSim
            {
                get { return mCreditsAwarded; }
                set { mCreditsAwarded = value; }
            }

            public CreditAwardtype CreditAwardType
            {
                get { return mCreditsAwardType; }
                set { mCreditsAwardType = value; }
            }

            public uint CourseLoad
            {
                get { return mCourseLoad; }
                set { mCourseLoad = value; }
            }

            public FinancialAidtype FinancialAidType
            {
                get { return mFinancialAidType; }
                set { mFinancialAidType = value; }
            }
        }

        /// <summary>
        /// Fills a picker entry for targetSim as seen from referenceSim: names, a large thumbnail,
        /// and liking plus label from their long-term relationship. When no relationship exists, it
        /// uses a Neighbor label with zero liking.
        /// </summary>
        public static PhoneSimPicker.SimPickerInfo CreateSimPickerInfo(SimDescription referenceSim, SimDescription targetSim)
        {
            PhoneSimPicker.SimPickerInfo info = new PhoneSimPicker.SimPickerInfo();

            info.SimDescription = targetSim;
            info.FirstName = targetSim.FirstName;
            info.LastName = targetSim.LastName;
            info.Thumbnail = targetSim.GetThumbnailKey(ThumbnailSize.Large, 0);

            Relationship rel = Relationship.Get(targetSim, referenceSim, false);
            if (rel != null)
            {
                LTRData ltrData = LTRData.Get(rel.LTR.CurrentLTR);
                string relText = ltrData.GetName(referenceSim, targetSim);

                info.RelationShip = rel.LTR.Liking;
                info.RelationshipText = relText;
                info.LtrType = rel.LTR.CurrentLTR;
                info.IsPetToPetRel = rel.IsPetToPetRelationship;
                // Cleared here and set again below only if the target works with the reference
                // Sim.
                info.CoWorker = false;
                info.Friend = rel.AreFriends();
                info.RelationshipWithFirstName = referenceSim.FirstName;
            }
            else
            {
                // With no relationship, Friend and the other relationship fields keep their
                // defaults, and the label falls back to Neighbor.
                LTRData ltrData = LTRData.Get(Sims3.UI.Controller.LongTermRelationshipTypes.Neighbor);

                info.RelationshipText = ltrData.GetName(referenceSim, targetSim);
                info.LtrType = Sims3.UI.Controller.LongTermRelationshipTypes.Neighbor;
                info.RelationShip = 0;
            }

            // Marks the target as a coworker when it is the reference Sim's boss or appears in
            // that Sim's coworker list. The loop stops at the first match.
            if ((referenceSim.CareerManager != null) && (referenceSim.CareerManager.Occupation != null))
            {
                if (targetSim == referenceSim.CareerManager.Occupation.Boss)
                {
                    info.CoWorker = true;
                }
                else if (referenceSim.CareerManager.Occupation.Coworkers != null)
                {
                    foreach (SimDescription coworker in referenceSim.CareerManager.Occupation.Coworkers)
                    {
                        if (coworker == targetSim)
                        {
                            info.CoWorker = true;
                            break;
                        }
                    }
                }
            }

            info.PreSelected = false;
            return info;
        }

        /// <summary>
        /// Uses an as cast, so any entry whose description is not a SimDescription yields null.
        /// </summary>
        public static SimDescription SimPickerInfoToSimDescription(PhoneSimPicker.SimPickerInfo info)
        {
            return (info.SimDescription as SimDescription);
        }
        #endregion

        #region Handlers

        /// <summary>
        /// Starts the loop only when no handle is held, so repeated calls don't layer the sound.
        /// </summary>
        private void StartEnrollmentMusic()
        {
            if (mEnrollmentAudioHandle == 0)
            {
                mEnrollmentAudioHandle = Sims3.SimIFace.Audio.StartSound(sEnrollmentAudioLoop);
            }
        }

        /// <summary>
        /// Stops the loop and zeroes the handle, so a second call does nothing.
        /// </summary>
        private void StopEnrollmentMusic()
        {
            if (mEnrollmentAudioHandle != 0)
            {
                Sims3.SimIFace.Audio.StopSound(mEnrollmentAudioHandle);
                mEnrollmentAudioHandle = 0;
            }
        }

        /// <summary>
        /// Rebuilds the source table from every candidate not currently selected.
        /// </summary>
        private void RepopulateSourceTable()
        {
            int firstVisibleRow = -1;
            int firstVisibleColumn = -1;
            // Records the scroll position before clearing; ScrollRowToTop restores it at the end
            // so a rebuild doesn't jump the list.
            mSourceTable.GetFirstVisibleCell(ref firstVisibleColumn, ref firstVisibleRow);

            mSourceTable.Clear();
            foreach (PhoneSimPicker.SimPickerInfo info in mSims)
            {
                if (!mSelectedSims.Contains(info))
                {
                    TableRow row = mSourceTable.CreateRow();
                    DualPaneSimPicker.DualPaneSimPickerRowController controller = new DualPaneSimPicker.DualPaneSimPickerRowController(row, mSourceTable, info);
                    row.RowController = controller;
                    // Every source row is built enabled, so any listed Sim can be moved across.
                    controller.Enabled = true;
                    mSourceTable.AddRow(row);
                }
            }

            // The selection is cleared, so the right arrow stays disabled until the player picks a
            // row again.
            mSourceTable.ClearSelection();
            mRightArrow.Enabled = false;
            mSourceTable.Flush();

            mSourceTable.ScrollRowToTop(firstVisibleRow);
        }

        /// <summary>
        /// Rebuilds the selected table in two passes: first it gathers or creates a record for each
        /// chosen Sim, then it clears the table and builds one row per Sim from those records.
        /// </summary>
        private void RepopulateSelectedSimTable()
        {
            mHouseholdFundsTxt.Caption = UIUtils.FormatMoney(mStartHouseholdFunds);
            int cost = mCurrentActor.FamilyFunds - mHouseholdFunds;

            mTuitionFundsTxt.Caption = UIUtils.FormatMoney(System.Math.Abs(cost));
            mTuitionFundsTxt.TextColor = ((cost < 0) ? EnrollmentDialog.BLUE : EnrollmentDialog.RED);

            // Records are gathered before the table is cleared because GetEnrollmentDataForSim
            // reads them from the current rows. Sims already listed keep their degree, load and
            // prices, so only newly added Sims are priced.
            List<EnrollmentData> oldenrollingSims = new List<EnrollmentData>();
            foreach (PhoneSimPicker.SimPickerInfo info in mSelectedSims)
            {
                ISimDescription status = (info.SimDescription as ISimDescription);
                EnrollmentData oldEnrollData = GetEnrollmentDataForSim(info.SimDescription);
                // A new Sim defaults to its last studied degree, or Business if none, with a load
                // of one course. The UpdateFunds call charges the running balance once for this
                // Sim.
                if (oldEnrollData == null)
                {
                    oldEnrollData = new EnrollmentData();
                    oldEnrollData.AcademicDegreeText = status.FullName;
                    oldEnrollData.EnrollingSimDesc = status;
                    oldEnrollData.AcademicDegreeName = ((SimDescription)status).LastStudiedDegree;
                    if (oldEnrollData.AcademicDegreeName == (ulong)AcademicDegreeNames.Undefined)
                    {
                        oldEnrollData.AcademicDegreeName = (ulong)AcademicDegreeNames.Business;
                    }
                    oldEnrollData.CourseLoad = 1;
                    int scholarshipAmount, creditsAwarded;
                    FinancialAidtype aidType;
                    CreditAwardtype creditAwardType;
                    // Prices with the explicit load of 1, not with the slider's current value.
                    oldEnrollData.CostPerSim = UpdateFunds(oldEnrollData.AcademicDegreeName, (info.SimDescription as SimDescription), oldEnrollData.CourseLoad, out scholarshipAmount, out aidType, out creditsAwarded, out creditAwardType);
                    oldEnrollData.FinancialAidType = aidType;
                    oldEnrollData.ScholarshipAmountPerSim = scholarshipAmount;
                    oldEnrollData.CreditsAwardedPerSim = creditsAwarded;
                    oldEnrollData.CreditAwardType = creditAwardType;

                }
                oldenrollingSims.Add(oldEnrollData);
            }

            mSelectedTable.Clear();
            foreach (PhoneSimPicker.SimPickerInfo info in mSelectedSims)
            {
                ISimDescription sim = (info.SimDescription as ISimDescription);

                // Matches a record to the Sim by reference. The fallback block below prices a Sim
                // with the same defaults as the first pass if no record is found.
                EnrollmentData enrollData = oldenrollingSims.Find(
                    delegate(EnrollmentData enrollment)
                    {
                        return (enrollment.EnrollingSimDesc == info.SimDescription);
                    });
                if (enrollData == null)
                {
                    enrollData = new EnrollmentData();
                    enrollData.AcademicDegreeText = sim.FullName;
                    enrollData.EnrollingSimDesc = sim;
                    enrollData.AcademicDegreeName = ((SimDescription)sim).LastStudiedDegree;
                    if (enrollData.AcademicDegreeName == (ulong)AcademicDegreeNames.Undefined)
                    {
                        enrollData.AcademicDegreeName = (ulong)AcademicDegreeNames.Business;
                    }
                    enrollData.CourseLoad = 1;
                    int scholarshipAmount, creditsAwarded;
                    FinancialAidtype aidType;
                    CreditAwardtype creditAwardType;
                    enrollData.CostPerSim = UpdateFunds(enrollData.AcademicDegreeName, (info.SimDescription as SimDescription), enrollData.CourseLoad, out scholarshipAmount, out aidType, out creditsAwarded, out creditAwardType);
                    enrollData.FinancialAidType = aidType;
                    enrollData.ScholarshipAmountPerSim = scholarshipAmount;
                    enrollData.CreditsAwardedPerSim = creditsAwarded;
                    enrollData.CreditAwardType = creditAwardType;
                }
                TableRow row = mSelectedTable.CreateRow();

                EnrollmentDialogRowController controller = new EnrollmentDialogRowController(row, mSelectedTable, info, enrollData);
                row.RowController = controller;

                mSelectedTable.AddRow(row);
            }
            // Rechecks the OK button after every rebuild, since the set of chosen Sims and the
            // balance may have changed.
            UpdateAcceptAvailability();
        }

        /// <summary>
        /// Sets both bars and the credits caption for one Sim and degree. For example, 4 of 10
        /// required credits gives progress 0.4 and a caption built from 24 and 60; with the slider
        /// at 3 and two terms, the bonus bar reads (4 + 6) / 10 = 1.0.
        /// </summary>
        public void UpdateDegreeProgressBar(object simDescObj, ulong academicDegreeEnum)
        {
            SimDescription simDesc = simDescObj as SimDescription;
            float progress = 0.0f;
            if (simDesc != null && simDesc.CareerManager != null && simDesc.CareerManager.DegreeManager != null)
            {
                AcademicDegree aDeg =
                    simDesc.CareerManager.DegreeManager.GetElement(academicDegreeEnum);

                AcademicDegreeStaticData aData =
                    AcademicDegreeManager.GetStaticElement(academicDegreeEnum);

                // With no static data for the degree, both bars are left exactly as they were.
                if (aData == null)
                {
                    return;
                }

                int credits = 0;
                if (aDeg != null)
                {
                    // If degree already exists..
                    credits = aDeg.NumberOfCreditsTowardDegree;
                    // A degree already in progress uses the credits earned toward it.
                    progress = (float)aDeg.NumberOfCreditsTowardDegree / (float)aData.RequiredNumberOfCredit;
                }
                else
                {
                    // Otherwise, check out bonus degree credits
                    credits = (simDesc.CareerManager.DegreeManager.GetGeneralsBonusCredit((AcademicDegreeNames)academicDegreeEnum)
                        + simDesc.CareerManager.DegreeManager.GetSUATBonusCredit((AcademicDegreeNames)academicDegreeEnum));
                    // With no record of the degree, the credits counted are the generals and SUAT
                    // bonus credits for it.
                    progress = (float)credits / (float)aData.RequiredNumberOfCredit;
                }

                // Above the requirement, the caption shows the required figure for both numbers,
                // so it never reads above full.
                if (credits > aData.RequiredNumberOfCredit)
                {
                    ProgressBarTxt.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/Enrollment:CreditsProgressBar", aData.RequiredNumberOfCredit * 6, aData.RequiredNumberOfCredit * 6);
                }
                else
                {
                    ProgressBarTxt.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/Enrollment:CreditsProgressBar", credits * 6, aData.RequiredNumberOfCredit * 6);
                }
                // Adds the credits the current load and term could earn. The bonus value is not
                // capped, so it can exceed the bar's maximum of 1.
                int extraCredits = CalculateMaxCreditsEarnable(mCourseLoadSldr.Value, mTermLen);
                mBonusFillBarConrol.MaxValue = 1.0f;
                mBonusFillBarConrol.Value = ((float)(credits + extraCredits)) / (float)aData.RequiredNumberOfCredit;
                mBonusFillBarConrol.RefreshBar();
            }

            // The main bar is set even when the Sim lacks career or degree managers, in which case
            // it shows zero progress.
            mFillBarConrol.MaxValue = 1.0f;
            mFillBarConrol.Value = progress;
            mFillBarConrol.RefreshBar();
        }

        /// <summary>
        /// Courses per day times terms; for example, 3 courses over 2 terms gives 6.
        /// </summary>
        public static int CalculateMaxCreditsEarnable(int numberOfCoursesPerDay, int termLength)
        {
            int totalCourses = numberOfCoursesPerDay * termLength;
            return totalCourses;
        }

        /// <summary>
        /// Reprices only the highlighted Sim when the slider moves, then refreshes its row, the
        /// credit icon and the progress bars.
        /// </summary>
        private void OnCourseLoadSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            Slider htmlSlider = sender as Slider;
            if (htmlSlider != null)
            {
                mCourseLoad = (uint)htmlSlider.Value;

                EnrollmentDialogRowController simItem;
                EnrollmentData enrollData = GetEnrollmentDataForSim(mSelectedSimDesc, out simItem);
                if (enrollData != null)
                {
                    // Backs out the old pricing before charging the new one. With a balance of
                    // 8000, CostPerSim of -3000 and aid of 1000, the balance returns to 10000.
                    mHouseholdFunds -= enrollData.CostPerSim;
                    mHouseholdFunds -= enrollData.ScholarshipAmountPerSim;

                    int creditsAwarded, scholarshipAmount;
                    FinancialAidtype aidType;
                    CreditAwardtype creditAwardType;

                    // The short overload reads mCourseLoad, set above, so the new load is priced
                    // before it is stored on the record.
                    enrollData.CostPerSim = UpdateFunds(enrollData.AcademicDegreeName, (mSelectedSimDesc as SimDescription), out scholarshipAmount, out aidType, out creditsAwarded, out creditAwardType);
                    enrollData.FinancialAidType = aidType;
                    enrollData.ScholarshipAmountPerSim = scholarshipAmount;
                    enrollData.CreditsAwardedPerSim = creditsAwarded;

                    enrollData.CourseLoad = mCourseLoad;
                    enrollData.CreditAwardType = creditAwardType;
                    // Refreshes the row from the new figures; the cost shows red while CostPerSim
                    // is negative.
                    simItem.mTextControlCost.Color = ((enrollData.CostPerSim < 0) ? EnrollmentDialog.RED : EnrollmentDialog.BLUE);

                    simItem.Cost = UIUtils.FormatMoney(Math.Abs(enrollData.CostPerSim));
                    simItem.Scholarship = enrollData.ScholarshipAmountPerSim;
                    simItem.AidType = enrollData.FinancialAidType;

                    UpdateCreditIcon(enrollData.CreditsAwardedPerSim, (int)enrollData.CreditAwardType, (int)enrollData.AcademicDegreeName);

                    //Update Academic Progress Bar
                    UpdateDegreeProgressBar(mSelectedSimDesc, (enrollData.AcademicDegreeName));
                }
            }
        }

        /// <summary>
        ///  user clicked the term length one or two buttons
        /// </summary>
        private void OnTermLengthButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Finds which term button was clicked; the button's index plus one becomes the term
            // length.
            for (int n = 0; n < mTermLengthButtons.Length; ++n)
            {
                if (mTermLengthButtons[n] == sender)
                {
                    mTermLen = n + 1;
                    if (mTermLen > 1)
                    {
                        mCourseLoadTxt.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Enrollment:CourseLoadTwoTerm");
                    }
                    else
                    {
                        mCourseLoadTxt.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Enrollment:CourseLoadOneTerm");
                    }
                    // The progress bar takes its degree from the combo's current position plus
                    // one.
                    UpdateDegreeProgressBar(mSelectedSimDesc, (mDegreeCombo.CurrentSelection + 1));
                    break;
                }
            }
            // Reprices every chosen Sim, because cost, and full and partial scholarships, scale
            // with the term length.
            UpdateFundsForAllSims();
        }

        /// <summary>
        /// Applies the combo's degree to the highlighted Sim's record and reprices it. It also
        /// updates the description, credit icon and progress bar.
        /// </summary>
        private void OnDegreeChange(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            EnrollmentDialogRowController simItem;
            EnrollmentData enrollData = GetEnrollmentDataForSim(mSelectedSimDesc, out simItem);

            if (enrollData != null)
            {
                mHouseholdFunds -= enrollData.CostPerSim;
                mHouseholdFunds -= enrollData.ScholarshipAmountPerSim;
                // Combo position i becomes degree value i + 1.
                enrollData.AcademicDegreeName = mDegreeCombo.CurrentSelection + 1;
                int creditsAwarded, scholarshipAmount;
                FinancialAidtype aidType;
                CreditAwardtype creditAwardType;

                enrollData.CostPerSim = UpdateFunds(enrollData.AcademicDegreeName, (mSelectedSimDesc as SimDescription), out scholarshipAmount, out aidType, out creditsAwarded, out creditAwardType);
                enrollData.FinancialAidType = aidType;
                enrollData.ScholarshipAmountPerSim = scholarshipAmount;
                enrollData.CreditsAwardedPerSim = creditsAwarded;
                enrollData.CreditAwardType = creditAwardType;

                enrollData.CourseLoad = mCourseLoad;
                simItem.mTextControlCost.Color = ((enrollData.CostPerSim < 0) ? EnrollmentDialog.RED : EnrollmentDialog.BLUE);

                simItem.Cost = UIUtils.FormatMoney(Math.Abs(enrollData.CostPerSim));
                simItem.Scholarship = enrollData.ScholarshipAmountPerSim;
                simItem.AidType = enrollData.FinancialAidType;

                // The description follows the chosen degree only when that degree has static data;
                // otherwise the previous text stays.
                AcademicDegreeStaticData aData =
                    AcademicDegreeManager.GetStaticElement(enrollData.AcademicDegreeName);

                if (aData != null)
                {
                    Text descriptionText = mModalDialogWindow.GetChildByID
                        ((uint)ControlIds.kDegreeDescriptionTextBox, true) as Text;

                    descriptionText.Caption = Responder.Instance.LocalizationModel.LocalizeString(aData.DegreeDescKey);
                }

                UpdateCreditIcon(enrollData.CreditsAwardedPerSim, (int)enrollData.CreditAwardType, (int)enrollData.AcademicDegreeName);

                //Update Academic Progress Bar
                UpdateDegreeProgressBar(mSelectedSimDesc, (enrollData.AcademicDegreeName));
            }
            // Runs even when no record is highlighted, so the OK state always reflects the current
            // choices.
            UpdateAcceptAvailability();
        }

        /// <summary>
        /// Starts from an enabled OK with the accept tooltip, then applies the checks in order. No
        /// chosen Sims, or a negative balance, disables it with its own tooltip. Any chosen Sim
        /// that has completed its chosen degree then disables it and overrides the tooltip.
        /// </summary>
        private void UpdateAcceptAvailability()
        {
            mOkayButton.Enabled = true;
            mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Accept");

            if (mSelectedSims.Count <= 0)
            {
                mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:NoSimsAccept");
                mOkayButton.Enabled = false;
            }
            else if (mHouseholdFunds < 0)
            {
                mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:NoMoneyAccept");
                mOkayButton.Enabled = false;
            }
            foreach (PhoneSimPicker.SimPickerInfo info in mSelectedSims)
            {
                SimDescription s = info.SimDescription as SimDescription;
                if (s != null)
                {
                    EnrollmentData enrollData = GetEnrollmentDataForSim(s);
                    if ((enrollData != null) && (s.CareerManager != null) && (s.CareerManager.DegreeManager != null) && (s.CareerManager.DegreeManager.HasCompletedDegree((AcademicDegreeNames)enrollData.AcademicDegreeName)))
                    {
                        mOkayButton.Enabled = false;
                        mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/Enrollment/Tooltip:AlreadyHasDegree");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan of the selected rows for the record whose Sim matches by reference; returns
        /// null when no row holds that Sim.
        /// </summary>
        private EnrollmentData GetEnrollmentDataForSim(object simdesc)
        {
            for (int i = 0; i < mSelectedTable.NumberRows; i++)
            {
                TableRow item = mSelectedTable.GetRow(i);
                if (item != null)
                {
                    EnrollmentDialogRowController enrollmentDialogController = item.RowController as EnrollmentDialogRowController;
                    if (enrollmentDialogController != null)
                    {
                        if ((enrollmentDialogController.EnrollmentData != null) && (enrollmentDialogController.EnrollmentData.EnrollingSimDesc != null) && (enrollmentDialogController.EnrollmentData.EnrollingSimDesc == simdesc))
                        {
                            return enrollmentDialogController.EnrollmentData;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan, but it also returns the row's controller. Both outputs are null together when
        /// nothing matches, so callers only use the controller after a non-null record.
        /// </summary>
        private EnrollmentData GetEnrollmentDataForSim(object simdesc, out EnrollmentDialogRowController rowController)
        {
            rowController = null;
            for (int i = 0; i < mSelectedTable.NumberRows; i++)
            {
                TableRow item = mSelectedTable.GetRow(i);
                if (item != null)
                {
                    EnrollmentDialogRowController enrollmentDialogController = item.RowController as EnrollmentDialogRowController;
                    if (enrollmentDialogController != null)
                    {
                        if ((enrollmentDialogController.EnrollmentData != null) && (enrollmentDialogController.EnrollmentData.EnrollingSimDesc != null) && (enrollmentDialogController.EnrollmentData.EnrollingSimDesc == simdesc))
                        {
                            rowController = enrollmentDialogController;
                            return enrollmentDialogController.EnrollmentData;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Prices with the slider's current load from CourseLoad rather than a record's stored
        /// load.
        /// </summary>
        private int UpdateFunds(ulong degreeIndex, SimDescription curSimDesc, out int scholarshipAmount, out FinancialAidtype aidType, out int creditsAwarded, out CreditAwardtype creditAwardType)
        {
            return UpdateFunds(degreeIndex, curSimDesc, CourseLoad, out scholarshipAmount, out aidType, out creditsAwarded, out creditAwardType);
        }

        /// <summary>
        /// Works out one Sim's gross cost and aid, charges the net outlay to the running balance,
        /// refreshes the tuition text and OK button, and returns the negated cost as the new
        /// CostPerSim. The caller must already have backed out any earlier pricing for this Sim, or
        /// the charge is counted twice.
        /// </summary>
        private int UpdateFunds(ulong degreeIndex, SimDescription curSimDesc, uint courseLoad, out int scholarshipAmount, out FinancialAidtype aidType, out int creditsAwarded, out CreditAwardtype creditAwardType)
        {
            AcademicDegreeStaticData aData =
                AcademicDegreeManager.GetStaticElement(degreeIndex);

            bool doesQualify;
            aidType = FinancialAidtype.None;
            scholarshipAmount = 0;
            creditsAwarded = 0;
            creditAwardType = CreditAwardtype.None;
            // Cost per credit times load times terms; for example, 400 per credit with a load of 3
            // over two terms gives 2400.
            float cost = (aData.CostPerCredit * (float)courseLoad * (float)TermLen);

            if (curSimDesc != null)
            {
                doesQualify = curSimDesc.CareerManager.DegreeManager.DoesQualifyForGrant(curSimDesc);
                aidType = curSimDesc.CareerManager.DegreeManager.GetFinacialAidType();
                if (aidType == FinancialAidtype.HonorsScholarship)
                {
                    // Honors aid is the honors amount plus the full cost, so the net outlay is
                    // minus the honors amount and the balance rises.
                    scholarshipAmount = AcademicDegreeManager.HonorsScholarshipAmount() + (int)cost;
                }
                else if (aidType == FinancialAidtype.FullScholarship)
                {
                    // Full and partial scholarships scale with the term length. Either one is
                    // replaced by the need-based grant when the Sim qualifies and the grant is
                    // larger.
                    scholarshipAmount = (AcademicDegreeManager.FullScholarshipAmount() * TermLen);
                    if (doesQualify && (AcademicDegreeManager.NeedBasedGrantAmount() > scholarshipAmount))
                    {
                        aidType = FinancialAidtype.Grant;
                        scholarshipAmount = AcademicDegreeManager.NeedBasedGrantAmount();
                    }
                }
                else if (aidType == FinancialAidtype.PartialScholarship)
                {
                    scholarshipAmount = (AcademicDegreeManager.PartialScholarshipAmount() * TermLen);
                    if (doesQualify && (AcademicDegreeManager.NeedBasedGrantAmount() > scholarshipAmount))
                    {
                        aidType = FinancialAidtype.Grant;
                        scholarshipAmount = AcademicDegreeManager.NeedBasedGrantAmount();
                    }
                }
                else if (doesQualify)
                {
                    aidType = FinancialAidtype.Grant;
                    scholarshipAmount = AcademicDegreeManager.NeedBasedGrantAmount();
                }

                // Bonus credits and their type come from the SUAT bonus for this degree. They feed
                // the credit icon and are not used in the cost.
                creditsAwarded = curSimDesc.CareerManager.DegreeManager.GetSUATBonusCredit((AcademicDegreeNames)degreeIndex);
                creditAwardType = curSimDesc.CareerManager.DegreeManager.GetSUATBonusCreditType((AcademicDegreeNames)degreeIndex);
            }

            // Charges cost minus aid: 2400 cost with 1000 aid lowers the balance by 1400, and aid
            // above cost raises it.
            mHouseholdFunds -= (int)(cost - scholarshipAmount);
            mHouseholdFundsTxt.Caption = UIUtils.FormatMoney(mStartHouseholdFunds);

            int totalCost = mCurrentActor.FamilyFunds - mHouseholdFunds;
            mTuitionFundsTxt.Caption = UIUtils.FormatMoney(System.Math.Abs(totalCost));
            mTuitionFundsTxt.TextColor = ((totalCost < 0) ? EnrollmentDialog.BLUE : EnrollmentDialog.RED);

            UpdateAcceptAvailability();
            // Truncates the float cost to an int and negates it, so CostPerSim is negative
            // whenever there is a cost.
            return (int)-cost;
        }

        /// <summary>
        /// Reprices every chosen Sim with that Sim's own stored load, backing out each old price
        /// first. The credit icon and bars are not refreshed here.
        /// </summary>
        private void UpdateFundsForAllSims()
        {
            EnrollmentDialogRowController simItem;
            foreach (PhoneSimPicker.SimPickerInfo info in mSelectedSims)
            {
                EnrollmentData enrollData = GetEnrollmentDataForSim(info.SimDescription, out simItem);
                if (enrollData != null)
                {
                    mHouseholdFunds -= enrollData.CostPerSim;
                    mHouseholdFunds -= enrollData.ScholarshipAmountPerSim;
                    int crditsAwarded;
                    int scholarshipAmount;
                    FinancialAidtype aidType;
                    CreditAwardtype creditAwardType;
                    enrollData.CostPerSim = UpdateFunds(enrollData.AcademicDegreeName, (info.SimDescription as SimDescription), enrollData.CourseLoad, out scholarshipAmount, out aidType, out crditsAwarded, out creditAwardType);
                    enrollData.FinancialAidType = aidType;
                    enrollData.ScholarshipAmountPerSim = scholarshipAmount;
                    enrollData.CreditsAwardedPerSim = crditsAwarded;
                    enrollData.CreditAwardType = creditAwardType;
                    simItem.mTextControlCost.Color = ((enrollData.CostPerSim < 0) ? EnrollmentDialog.RED : EnrollmentDialog.BLUE);
                    simItem.Cost = UIUtils.FormatMoney(Math.Abs(enrollData.CostPerSim));
                    simItem.Scholarship = enrollData.ScholarshipAmountPerSim;
                    simItem.AidType = enrollData.FinancialAidType;
                }
            }
        }

        private void OnArrowClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (sender.ID == (uint)ControlIds.kLeftArrow)
            {
                // The left arrow removes the highlighted selected row. OnSelectionChanged enables
                // the arrow only while such a row is highlighted.
                TableRow simTableRow = mSelectedTable.GetRow(mSelectedTable.SelectedItem);
                EnrollmentDialogRowController cont =
                    simTableRow.RowController as EnrollmentDialogRowController;
                PhoneSimPicker.SimPickerInfo info = cont.Info;
                mSelectedSims.Remove(info);
                RemoveFromSelectedTable(info.SimDescription);
            }
            else
            {
                TableRow sourceTableRow = mSourceTable.GetRow(mSourceTable.SelectedItem);
                DualPaneSimPicker.DualPaneSimPickerRowController controller =
                    sourceTableRow.RowController as DualPaneSimPicker.DualPaneSimPickerRowController;

                PhoneSimPicker.SimPickerInfo info = controller.Info;
                // The right arrow adds the highlighted source Sim. Its record is created and
                // priced during the rebuild below.
                mSelectedSims.Add(info);
            }
            // Controls are disabled before the rebuild. The selection handler at the end
            // re-enables those that apply to the new highlight.
            mCourseLoadSldr.Enabled = false;
            mDegreeCombo.Enabled = false;
            mLeftArrow.Enabled = false;
            mRightArrow.Enabled = false;

            RepopulateSourceTable();
            RepopulateSelectedSimTable();

            mSelectedTable.Flush();

            mSelectedTable.ClearSelection();
            // Highlights the last chosen Sim, which is the newly added one after a right-arrow
            // move. The position is -1 when the list is empty.
            mSelectedTable.SetSelection(mSelectedSims.Count - 1);
            OnSelectionChanged(mSelectedTable, null);
        }

        /// <summary>
        /// Finds the Sim's row and refunds its pricing to the running balance before removing the
        /// row. It returns false when the Sim has no row.
        /// </summary>
        private bool RemoveFromSelectedTable(object simdesc)
        {
            for (int i = 0; i < mSelectedTable.NumberRows; i++)
            {
                TableRow item = mSelectedTable.GetRow(i);
                if (item != null)
                {
                    EnrollmentDialogRowController enrollmentDialogController = item.RowController as EnrollmentDialogRowController;
                    if (enrollmentDialogController != null)
                    {
                        if ((enrollmentDialogController.EnrollmentData != null) && (enrollmentDialogController.EnrollmentData.EnrollingSimDesc != null) && (enrollmentDialogController.EnrollmentData.EnrollingSimDesc == simdesc))
                        {
                            mHouseholdFunds -= enrollmentDialogController.EnrollmentData.CostPerSim;
                            mHouseholdFunds -= enrollmentDialogController.EnrollmentData.ScholarshipAmountPerSim;

                            // This path shows the current balance as a plain number in the
                            // household funds text, while the other paths show the formatted start
                            // funds.
                            mHouseholdFundsTxt.Caption = mHouseholdFunds.ToString();
                            int cost = mCurrentActor.FamilyFunds - mHouseholdFunds;

                            mTuitionFundsTxt.Caption = UIUtils.FormatMoney(System.Math.Abs(cost));
                            mTuitionFundsTxt.TextColor = ((cost < 0) ? EnrollmentDialog.BLUE : EnrollmentDialog.RED);

                            mSelectedTable.RemoveRowByController(enrollmentDialogController);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Double-clicking a selected row removes that Sim, and double-clicking an enabled source
        /// row adds it. It then plays a shift sound and rebuilds both tables the same way as the
        /// arrow buttons.
        /// </summary>
        private void OnGridDoubleClicked(TableContainer sender, TableRow row)
        {
            bool refresh = false;

            if (sender.ID == (uint)ControlIds.kinviteeTable)
            {
                EnrollmentDialogRowController enrollmentDialogRow =
                    row.RowController as EnrollmentDialogRowController;
                PhoneSimPicker.SimPickerInfo info = enrollmentDialogRow.Info;

                mSelectedSims.Remove(info);
                RemoveFromSelectedTable(info.SimDescription);
                refresh = true;
            }
            else
            {
                DualPaneSimPicker.DualPaneSimPickerRowController dualPaneSimPickerRow = row.RowController as DualPaneSimPicker.DualPaneSimPickerRowController;
                // Disabled source rows ignore a double-click, and nothing is rebuilt.
                if (dualPaneSimPickerRow.Enabled)
                {
                    PhoneSimPicker.SimPickerInfo info = dualPaneSimPickerRow.Info;
                    mSelectedSims.Add(info);
                    refresh = true;
                }
            }

            if (refresh)
            {
                Sims3.SimIFace.Audio.StartSound("ui_panel_shift");

                mLeftArrow.Enabled = false;
                mRightArrow.Enabled = false;
                mDegreeCombo.Enabled = false;
                mCourseLoadSldr.Enabled = false;

                RepopulateSourceTable();
                RepopulateSelectedSimTable();

                mSelectedTable.Flush();
                mSelectedTable.ClearSelection();
                mSelectedTable.SetSelection(mSelectedSims.Count - 1);
                OnSelectionChanged(mSelectedTable, null);
            }
        }

        /// <summary>
        /// Cancel discards any result and ends the dialog, so Show returns null.
        /// </summary>
        private void OnCloseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mResult = null;
            eventArgs.Handled = true;
            EndDialog(0);
        }

        /// <summary>
        /// Hands the confirmation to a one-shot simulator task instead of showing it inside the
        /// click handler.
        /// </summary>
        private void OnOkayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            Simulator.AddObject(new OneShotFunctionTask(ConfirmAccept));
        }

        /// <summary>
        /// Asks for confirmation, adding a travel warning when that expansion is installed. On
        /// acceptance it collects every row's record in table order, totals them into TotalCost,
        /// plays the leaving sting and ends the dialog.
        /// </summary>
        private void ConfirmAccept()
        {
            string confirmMessage = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/Enrollment:AreYouSure");
            if (GameUtils.IsInstalled(ProductVersion.EP11))
            {
                confirmMessage += Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Objects/Miscellaneous/TimePortal:ConfirmWarningTravelWith");
            }

            if (!AcceptCancelDialog.Show(confirmMessage))
            {
                // Declining leaves the dialog open with every choice unchanged.
                return;
            }

            // Reset before summing; TotalCost is the sum of CostPerSim plus aid, which is negative
            // while the household pays overall.
            TotalCost = 0;
            List<IEnrollmentData> enrollingSims = new List<IEnrollmentData>();
            for (int i = 0; i < mSelectedTable.NumberRows; i++)
            {
                TableRow item = mSelectedTable.GetRow(i);
                if (item != null)
                {
                    EnrollmentDialogRowController enrollmentDialogController = item.RowController as
                        EnrollmentDialogRowController;
                    if (enrollmentDialogController != null)
                    {
                        if (enrollmentDialogController.EnrollmentData != null)
                        {
                            TotalCost += enrollmentDialogController.EnrollmentData.CostPerSim;
                            TotalCost += enrollmentDialogController.EnrollmentData.ScholarshipAmountPerSim;
                            enrollingSims.Add(enrollmentDialogController.EnrollmentData);
                        }
                    }
                }
            }
            mResult = enrollingSims;
            Sims3.SimIFace.Audio.StartSound("sting_ep9_leave_univ");
            EndDialog(0);
        }

        /// <summary>
        /// Sets the credit icon's image and tooltip for the highlighted Sim. The tooltip key is
        /// built from the degree value and a Full or Partial suffix, and the credit count is
        /// multiplied by six.
        /// </summary>
        private void UpdateCreditIcon(int CreditsAwardedPerSim, int creditAwardType, int degreeName)
        {

            if (CreditsAwardedPerSim > 0)
            {
                // The suffix is Full for any positive award-type value and Partial otherwise,
                // while the image below is chosen by the exact enum value.
                mCreditIconWin.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/Enrollment:CreditToolTip" +
                    degreeName.ToString() + (creditAwardType > 0 ? "Full" : "Partial"), CreditsAwardedPerSim * 6);

                // An award type matching neither case leaves the previous image in place.
                switch (creditAwardType)
                {
                    case (int)CreditAwardtype.PartialCredit:
                        // The degree value minus one indexes the six-entry icon arrays, so degree
                        // value 1 uses the first name.
                        mCreditIconWin.SetImage(ResourceKey.CreatePNGKey(PartialScholarshipCreditsIconName[degreeName - 1],
                            ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9)));
                        break;
                    case (int)CreditAwardtype.FullCredit:
                        mCreditIconWin.SetImage(ResourceKey.CreatePNGKey(FullScholarshipCreditsIconName[degreeName - 1],
                            ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9)));
                        break;
                }
            }
            else
            {
                // With no bonus credits, the image is cleared and the no-credit tooltip is shown.
                mCreditIconWin.SetImage(ResourceKey.kInvalidResourceKey);
                mCreditIconWin.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/Enrollment:NoCreditToolTip");
            }
        }

        #endregion

        /// <summary>
        /// OnEnd always returns true here, so every end stops the music, ends the modal loop and
        /// disposes the dialog.
        /// </summary>
        protected override void EndDialog(uint endID)
        {
            if (OnEnd(endID))
            {
                StopEnrollmentMusic();
                StopModal();
                Dispose();
            }
        }

        /// <summary>
        /// For the selected table, it loads the highlighted Sim's record into the combo,
        /// description, slider, credit icon and bars, and enables editing. For the source table, it
        /// enables the right arrow only when the highlighted row's controller is enabled.
        /// </summary>
        private void OnSelectionChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            if (sender == mSelectedTable)
            {
                if ((mSelectedTable.SelectedItem >= 0) && (mSelectedTable.GetRow(mSelectedTable.SelectedItem) != null))
                {
                    TableRow item = mSelectedTable.GetRow(mSelectedTable.SelectedItem);
                    if (item != null)
                    {
                        EnrollmentDialogRowController tableController =

                        item.RowController as EnrollmentDialogRowController;
                        PhoneSimPicker.SimPickerInfo info = tableController.Info;

                        mSelectedSimDesc = info.SimDescription;

                        EnrollmentData data = GetEnrollmentDataForSim(mSelectedSimDesc);
                        if (data != null)
                        {
                            // Unhooks OnDegreeChange while the combo is set from the record, so
                            // showing a Sim's degree doesn't reprice that Sim a second time.
                            mDegreeCombo.SelectionChange -= OnDegreeChange;
                            mDegreeCombo.CurrentSelection = (uint)(data.AcademicDegreeName - 1);
                            mDegreeCombo.SelectionChange += OnDegreeChange;

                            AcademicDegreeStaticData aData =
                                AcademicDegreeManager.GetStaticElement(data.AcademicDegreeName);
                            if (aData != null)
                            {
                                mDegreeDescription.Caption =
                                    Responder.Instance.LocalizationModel.LocalizeString(aData.DegreeDescKey);
                            }

                            // Syncs the slider and mCourseLoad to the record's load, so later
                            // slider or degree changes price this Sim with its own load.
                            mCourseLoadSldr.Value = (int)data.CourseLoad;
                            mCourseLoad = (uint)mCourseLoadSldr.Value;
                            mLeftArrow.Enabled = true;
                            UpdateCreditIcon(data.CreditsAwardedPerSim, (int)data.CreditAwardType, (int)data.AcademicDegreeName);
                            //Update Academic Progress Bar
                            UpdateDegreeProgressBar(mSelectedSimDesc, (data.AcademicDegreeName));
                        }

                        // The area-of-study caption names the highlighted Sim. It is set even when
                        // no record was found for that Sim.
                        mAreaOfStudy.Caption =
                            Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/Enrollment:AreaOfStudy") + " " +
                            Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/ObjectPicker:FirstLastName"
                            , ((mSelectedSimDesc as SimDescription).FirstName), ((mSelectedSimDesc as SimDescription).LastName));
                    }
                    // The combo and slider are enabled whenever a selected row is highlighted,
                    // even if its record lookup failed.
                    mDegreeCombo.Enabled = true;
                    mCourseLoadSldr.Enabled = true;
                }
                else
                {
                    // With no highlighted row there is nothing to remove, so the left arrow is
                    // disabled.
                    mLeftArrow.Enabled = false;
                }
            }
            else
            {
                // With no highlighted source row, there is nothing to add and the right arrow is
                // disabled.
                if (mSourceTable.SelectedItem >= 0)
                {
                    TableRow item = mSourceTable.GetRow(mSourceTable.SelectedItem);
                    if (item != null)
                    {
                        DualPaneSimPicker.DualPaneSimPickerRowController controller = item.RowController
                            as DualPaneSimPicker.DualPaneSimPickerRowController;
                        if ((controller != null) && (controller.Enabled))
                        {
                            mRightArrow.Enabled = true;
                        }
                        else
                        {
                            mRightArrow.Enabled = false;
                        }
                    }
                }
                else
                {
                    mRightArrow.Enabled = false;
                }
            }
        }
    }
}
