/*
 * Fills an info view with one row per budget line of the active task: cost centres first, then
 * consumable resources, then permanent resources. Each row passes a name, a category label, a rate
 * description and the allocated value in currency form.
 */
using VALVIDEX.Controller;
using TELSANIA.Constants;
using ProgrammeDatabase;

public class BudgetViewController : DynamicInfoViewController
{
	public BudgetViewController(IActiveTask activeTask, IDynamicInfoView view) : base(activeTask, view) { }
	
	protected override void OnCurrentTaskChanged(ProgrammeTask task)
	{
		// The previous task's rows are cleared first, so a null task leaves the view empty.
		View.ClearItems();

		if (task is null)
		{
			return;
		}

		for (int i = 0; i < task.CostCentres.Count; i++)
		{
			CostCentre costCentre = task.CostCentres[i];
			
			// For example, rate 50 with unit "hour" gives the currency form of 50 followed by "
			// per hour".
			string rateString = $"{((double)costCentre.rate).ToCurrencyString()} per {costCentre.rateUnit}";
			View.AddItem(costCentre.costCentreName, "Cost Centre", rateString, costCentre.allocValue.ToCurrencyString() ?? "");
		}

		foreach (ConsumableResource consumableResource in task.ConsumableResources)
		{
			View.AddItem(
				consumableResource.resourceName,
				"Consumable Resource",
				$"{consumableResource.quantity} units @ {((double)consumableResource.costPerUnit).ToCurrencyString()} per {consumableResource.measurement}",
				consumableResource.allocValue.ToCurrencyString() ?? ""
			);
		}
		
		foreach (PermanentResource permanentResource in task.PermanentResources)
		{
			View.AddItem(
				permanentResource.resourceName,
				"Permanent Resource",
				$"{permanentResource.allocNum} units @ {((double)permanentResource.rate).ToCurrencyString()} per {permanentResource.rateUnit}",
				permanentResource.allocValue.ToCurrencyString() ?? ""
			);
		}
	}
}
