/*
 * Computes time-based costs from budget records. The IBudget overload dispatches on the runtime
 * type and returns 0 for any other type. Each typed overload returns 0 for null or for a
 * calculation or rate type it does not handle. Rate units are matched to the known unit names
 * ignoring case, then converted to seconds through the unit table, so an unknown unit also yields
 * 0.
 */
using System;
using VALVIDEX.Controller;
using TELSANIA;
using TELSANIA.Resources;
using CostCentre = ProgrammeDatabase.CostCentre;
using IBudget = ProgrammeDatabase.IBudget;
using ConsumableResource = ProgrammeDatabase.ConsumableResource;
using PermanentResource = ProgrammeDatabase.PermanentResource;

namespace VALVIDEX.Controller
{
    public static class ProgrammeDatabaseExtensions
    {
        public static double GetDurationCost(this IBudget budget, double durationSeconds)
        {
            switch(budget)
            {
                case CostCentre cc: return cc.GetDurationCost(durationSeconds);
                case ConsumableResource cr: return cr.GetDurationCost(durationSeconds);
                case PermanentResource pr: return pr.GetDurationCost(durationSeconds);
                default: return 0;
            }
        }

        /// <summary>
        /// Only fixed-rate cost centres contribute. The result is the share of durationSeconds over
        /// usageDurationSeconds times the rate; for example, 1800 of 3600 seconds at rate 100 gives
        /// 50.
        /// </summary>
        public static double GetUsageCostPortion(this CostCentre costCentre, double durationSeconds, double usageDurationSeconds)
        {
            if (costCentre == null || costCentre.calculationType != CostCentre.CalculationType.FixedRate)
                return 0;

            return (durationSeconds / usageDurationSeconds) * costCentre.rate;
        }

        public static double GetDurationCost(this CostCentre costCentre, double durationSeconds)
        {
            if(costCentre == null || costCentre.calculationType != CostCentre.CalculationType.Lump)
                return 0;

            // Finding the canonical option first lets a rate unit written in any letter case reach
            // the seconds table. For example, if the unit maps to 3600 seconds, then 7200 seconds
            // at rate 50 costs 2 × 50 = 100.
            string unitOfTime = Array.Find(TELSANIA.Constants.UnitsOfTime.Options, uot => uot.Equals(costCentre.rateUnit, StringComparison.OrdinalIgnoreCase));
            if(string.IsNullOrEmpty(unitOfTime) || !TELSANIA.Constants.UnitsOfTime.UnitSeconds.TryGetValue(unitOfTime, out double unitOfTimeSeconds))
                return 0;

            return durationSeconds / unitOfTimeSeconds * costCentre.rate;
        }

        public static double GetDurationCost(this ConsumableResource consumableResource, double durationSeconds)
        {
            if(consumableResource == null || consumableResource.costPerUnit == 0)
                return 0;

            // Consumption rate is applied per second of duration; for example, 60 seconds × 0.5 ×
            // cost 2 gives 60.
            return durationSeconds * consumableResource.consumptionRate * consumableResource.costPerUnit;
        }

        public static double GetDurationCost(this PermanentResource permanentResource, double durationSeconds)
        {
            if(permanentResource == null || permanentResource.rateType != PermanentResource.RateType.Time || permanentResource.rate == 0)
                return 0;

            string unitOfTime = Array.Find(TELSANIA.Constants.UnitsOfTime.Options, uot => uot.Equals(permanentResource.rateUnit, StringComparison.OrdinalIgnoreCase));
            if(string.IsNullOrEmpty(unitOfTime) || !TELSANIA.Constants.UnitsOfTime.UnitSeconds.TryGetValue(unitOfTime, out double unitOfTimeSeconds))
                return 0;

            // Works like the lump cost-centre formula but is also multiplied by allocNum; for
            // example, 2 units × 2 allocated × rate 10 gives 40.
            return durationSeconds / unitOfTimeSeconds * permanentResource.allocNum * permanentResource.rate;
        }
    }
}
