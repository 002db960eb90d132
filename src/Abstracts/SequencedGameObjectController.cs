/*
 * Drives a set of controlled objects through a sequence, entering one object at a time and telling
 * every object when the sequence starts and completes. Objects are gathered in
 * mControlledObjectsList, and FinishSetup fixes them into mControlledObjects; if nothing calls
 * FinishSetup first, the first OnSequenceStart does. SelectSequence picks the order and sets the
 * step in m_Increment. Each UpdateSequencer call starts the sequence if needed, then advances one
 * step through the matching HandleNext method, with Random left to the subclass. Reaching an end
 * completes the sequence on every object and starts it again.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
namespace Sims3.Gameplay.Abstracts
{
	[Persistable]
		public abstract class SequencedGameObjectController<Type> : GameObject
		where Type : ISequencedGameObject
	{
		protected Sims3.SimIFace.Enums.SequenceType m_CurrentSequenceType;
		/// <summary>
		/// Holds objects only until setup finishes: FinishSetup copies it into mControlledObjects
		/// and sets it to null, so objects must be added before the first start.
		/// </summary>
		protected List<Type> mControlledObjectsList;
		public Type[] mControlledObjects;
		/// <summary>
		/// Index of the currently entered object; each step leaves it, moves it by m_Increment and
		/// enters the new index.
		/// </summary>
		protected int m_LastEnteredIndex;
		protected int m_NumberOfControlledObjects;
		/// <summary>
		/// Step of +1 or -1, set by OnSelectSequenceType and flipped by PingPong at the ends; it
		/// stays 0 until a type other than Random is selected.
		/// </summary>
		protected int m_Increment;
		protected bool mSetupFinished;
		/// <summary>
		/// True from OnSequenceStart until OnSequenceComplete; OnSequenceIncrement uses it to start
		/// the sequence on the first update.
		/// </summary>
		protected bool mStartCalled;
		protected bool mLooping;
		#region public functions
		public SequencedGameObjectController()
		{
			m_CurrentSequenceType = Sims3.SimIFace.Enums.SequenceType.Random;
			m_NumberOfControlledObjects = 0;
			m_LastEnteredIndex = 0;
			m_Increment = 0;
			mControlledObjectsList = null;
			mControlledObjects = null;

			mSetupFinished = false;
			mStartCalled = false;
			mLooping = true;
		}

		/// <summary>
		/// Clears array entries only up to m_NumberOfControlledObjects, which matches the array
		/// length once FinishSetup has run.
		/// </summary>
		public override void Dispose()
		{
			if (mControlledObjects != null)
			{
				Array.Clear(mControlledObjects, 0, m_NumberOfControlledObjects);
			}
			if (mControlledObjectsList != null)
			{
				mControlledObjectsList.Clear();
				mControlledObjectsList = null;
			}
		}

		/// <summary>
		/// Needs mControlledObjectsList to be non-null; afterwards the count and the array stay
		/// fixed.
		/// </summary>
		public void FinishSetup()
		{
			m_NumberOfControlledObjects = mControlledObjectsList.Count;
			mControlledObjects = mControlledObjectsList.ToArray();
			mControlledObjectsList.Clear();
			mControlledObjectsList = null;
			mSetupFinished = true;
		}

		/// <summary>
		/// Returns false and changes nothing when the type equals the current one; because the
		/// constructor starts at Random, selecting Random first returns false.
		/// </summary>
		public bool SelectSequence(Sims3.SimIFace.Enums.SequenceType newSequenceType)
		{
			return OnSelectSequenceType(newSequenceType);
		}

		/// <summary>
		/// Always enters index 0, whatever the type; in HighToLow the next step finds index 0 and
		/// wraps to the last index.
		/// </summary>
		public virtual void StartSequencer()
		{
			OnSequenceStart();
			m_LastEnteredIndex = 0;
			mControlledObjects[m_LastEnteredIndex].OnSequenceEnter();
		}

		public virtual void StopSequencer()
		{
			CompleteSequence();
			m_LastEnteredIndex = 0;
		}

		private void CompleteSequence()
		{
			bool looping = mLooping;
			mLooping = false;
			OnSequenceComplete();
			mLooping = looping;
		}

		public virtual void UpdateSequencer()
		{
			OnSequenceIncrement();
		}

		#endregion
		#region protected functions



		/// <summary>
		/// With 3 objects and step 1: 0 to 1, 1 to 2, then at index 2 the sequence completes,
		/// restarts and enters 0 with no leave call on object 2.
		/// </summary>
		protected void HandleNextLowToHigh()
		{
			if (m_LastEnteredIndex < (m_NumberOfControlledObjects - 1))
			{
				mControlledObjects[m_LastEnteredIndex].OnSequenceLeave();
				m_LastEnteredIndex += m_Increment;
				mControlledObjects[m_LastEnteredIndex].OnSequenceEnter();
			}
			else
			{
				CompleteSequence();
				OnSequenceStart();
				m_LastEnteredIndex = 0;
				mControlledObjects[m_LastEnteredIndex].OnSequenceEnter();
			}
		}

		protected abstract void HandleNextRandom();

		protected void HandleNextHighToLow()
		{
			if (m_LastEnteredIndex > 0)
			{
				mControlledObjects[m_LastEnteredIndex].OnSequenceLeave();
				m_LastEnteredIndex += m_Increment;
				mControlledObjects[m_LastEnteredIndex].OnSequenceEnter();
			}
			else
			{
				CompleteSequence();
				OnSequenceStart();
				m_LastEnteredIndex = m_NumberOfControlledObjects - 1;
				mControlledObjects[m_LastEnteredIndex].OnSequenceEnter();
			}
		}

		/// <summary>
		/// With 3 objects: 0 to 1, 1 to 2 sets step -1, 2 to 1, then 1 to 0 sets step 1 and
		/// completes and restarts while object 0 stays entered.
		/// </summary>
		protected void HandleNextPingPong()
		{
			mControlledObjects[m_LastEnteredIndex].OnSequenceLeave();
			m_LastEnteredIndex += m_Increment;
			mControlledObjects[m_LastEnteredIndex].OnSequenceEnter();
			if (m_LastEnteredIndex == 0)
			{
				m_Increment = 1;
				CompleteSequence();
				OnSequenceStart();
				return;
			}
			if (m_LastEnteredIndex == (m_NumberOfControlledObjects - 1))
			{
				m_Increment = -1;
			}
		}

		protected virtual bool OnSelectSequenceType(Sims3.SimIFace.Enums.SequenceType newSequenceType)
		{
			if (newSequenceType != m_CurrentSequenceType)
			{
				m_CurrentSequenceType = newSequenceType;
                switch (newSequenceType)
                {
                    case Sims3.SimIFace.Enums.SequenceType.LowToHigh:
                        {
                            m_Increment = 1;
                            break;
                        }
                    case Sims3.SimIFace.Enums.SequenceType.HighToLow:
                        {
                            m_Increment = -1;
                            break;
                        }
                    case Sims3.SimIFace.Enums.SequenceType.PingPong:
                        {
                            m_Increment = 1;
                            break;
                        }
                    case Sims3.SimIFace.Enums.SequenceType.Random:
                        {
                            break;
                        }
                }
				return true;
			}
			return false;
		}

		protected virtual void OnSequenceComplete()
		{
			mStartCalled = false;
			for (int i = 0; i < m_NumberOfControlledObjects; i++)
			{
				mControlledObjects[i].OnSequenceComplete();
			}
			// When looping, completion immediately restarts at index 0. The controller's own
			// callers go through CompleteSequence, which turns looping off for the call, since they
			// stop or restart the sequence themselves.
			if (mLooping)
			{
				mStartCalled = true;
				StartSequencer();
			}
		}

		/// <summary>
		/// On the first update the sequence both starts and steps; in LowToHigh, StartSequencer
		/// enters 0 and the same call then moves to 1.
		/// </summary>
		protected void OnSequenceIncrement()
		{
			if (!mStartCalled)
			{
				StartSequencer();
			}
			switch (m_CurrentSequenceType)
			{
				case Sims3.SimIFace.Enums.SequenceType.LowToHigh:
					{
						HandleNextLowToHigh();
						break;
					}

				case Sims3.SimIFace.Enums.SequenceType.HighToLow:
					{
						HandleNextHighToLow();
						break;
					}
				case Sims3.SimIFace.Enums.SequenceType.PingPong:
					{
						HandleNextPingPong();
						break;
					}
				case Sims3.SimIFace.Enums.SequenceType.Random:
					{
						HandleNextRandom();
						break;
					}
			}
		}

		/// <summary>
		/// Finishes setup lazily, so the array and count are valid before any object is notified.
		/// </summary>
		protected void OnSequenceStart()
		{
			if (!mSetupFinished)
			{
				FinishSetup();
			}
			mStartCalled = true;
			for (int i = 0; i < m_NumberOfControlledObjects; i++)
			{
				mControlledObjects[i].OnSequenceStart();
			}
		}
		#endregion
	}

}
