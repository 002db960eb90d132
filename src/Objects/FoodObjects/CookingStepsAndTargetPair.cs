/*
 * Couples an ordered list of cooking steps with the Type of the appliance that does the main
 * cooking.
 */
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Objects.FoodObjects
{
    public class CookingStepsAndTargetPair
    {
        public CookingStepsAndTargetPair(Type primaryCookingObject, List<CookingStep> steps)
        {
            Steps = steps;
            PrimaryCookObjectType = primaryCookingObject;
        }

        public List<CookingStep> Steps;

        public Type PrimaryCookObjectType;
    }
}
