/*
 * Diploma object for a university degree. On creation it reads the degree passed in through its
 * init parameters, picks a material from that degree's guid, and stores the degree name and letter
 * grade. Export and import save and restore these two fields under fixed property keys. Viewing
 * shows them with the sim and school names.
 */
using System;
using Sims3.SimIFace;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.UI;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Rewards
{
	public class UniversityDiploma : Diploma
	{
		/// <summary>
		/// Property keys for the degree name and grade in the exported stream; import must read
		/// back with the same keys.
		/// </summary>
		const uint kDegreeName = 0xDDF048D1;
		const uint kUniversityGrade = 0x1DF048CE;

		protected AcademicsUtility.AcademicGrade mUniversityGrade;
		protected string mDegreeName = "";

		public UniversityDiploma(): base()
		{

		}

		#region Overrides of Diploma

		public override void OnCreation()
		{
			UniversityDiplomaInitParameters initParameters = Simulator.GetObjectInitParameters(ObjectId) as UniversityDiplomaInitParameters;
			if (initParameters != null)
			{
				AcademicDegree degree = initParameters.Degree;
				if (degree != null)
				{
					// Only these six degree guids pick a material; any other degree keeps the base
					// material but still records its name and grade.
					switch (degree.Guid)
					{
						case AcademicDegreeNames.BaDegree:
							SetMaterial("Business");
							break;
						case AcademicDegreeNames.BEngineeringDegree:
							SetMaterial("Technology");
							break;
						case AcademicDegreeNames.BScienceDegree:
							SetMaterial("Science");
							break;
						case AcademicDegreeNames.FineArtsDegree:
							SetMaterial("FineArts");
							break;
						case AcademicDegreeNames.JournalismDegree:
							SetMaterial("Communications");
							break;
						case AcademicDegreeNames.PhysicalEducationDegree:
							SetMaterial("PhysEd");
							break;
					}

					mDegreeName = degree.DegreeName;
					mUniversityGrade = degree.CurrentGpaAsLetterGrade;
				}
			}

			// Base creation runs after the degree fields are set; with no init parameters or no
			// degree, the name stays empty.
			base.OnCreation();
		}

		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			writer.WriteString(kDegreeName, mDegreeName);
			writer.WriteInt32(kUniversityGrade, (int)mUniversityGrade);

			return base.ExportContent(resKeyTable, objIdTable, writer);
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			reader.ReadString(kDegreeName, out mDegreeName, "");

			int grade = -1;
			// A missing grade entry yields the default 0, which is cast straight to the grade
			// enum.
			reader.ReadInt32(kUniversityGrade, out grade, 0);
			mUniversityGrade = (AcademicsUtility.AcademicGrade)grade;

			return base.ImportContent(resKeyTable, objIdTable, reader);
		}

		public override void OnView(Sim viewingSim)
		{
			if (viewingSim.IsSelectable && !viewingSim.IsInAutonomousInteraction())
			{
				// The grade's enum name is appended to the key, so each grade needs a matching
				// localized string.
				string grade = Localization.LocalizeString("Gameplay/Academics/AcademicDegree:Grade" + mUniversityGrade.ToString());
				string schoolUni = Localization.LocalizeString(mSchoolName);

				viewingSim.ShowTNSIfSelectable(TNSNames.UniversityDiplomaView, this, null, null, mIsFemale, false, new object[4]
				{
			this.mSimName,
			(object) schoolUni,
			this.mDegreeName,
			(object) grade
				});
			}
		}
		#endregion
	}
}
