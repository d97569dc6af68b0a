/*
 * Tests the programme model directly, with no scene: calendar working time and budget costing on a
 * fixture programme, property search sets and BIM links resolved against a small in-memory model,
 * and two edge cases of programme and task creation. The model helpers below build one tower model
 * whose entity types vary by value index, so each search test changes only those indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProgrammeDatabase;
using VALVIDEX.Controller;
using Xunit;

public class ProgrammeModelTests
{
    static readonly DateTime Monday = ProgrammeFixtures.Monday;

    [Fact]
    public void CalendarsCountWorkingTimeAndBudgetRowsCostIt()
    {
        // Budgeted cost is 1000 + 500 = 1500, the two alloc values; the rates apply only to
        // duration costs.
        var costCentre = new CostCentre { taskId = 0, calculationType = CostCentre.CalculationType.Lump, rate = 50, rateUnit = "Hour", allocType = AllocType.Cost, allocValue = 1000 };
        var permanent = new PermanentResource { taskId = 0, rateType = PermanentResource.RateType.Time, rate = 20, rateUnit = "day", allocNum = 2, allocValue = 500 };
        var programme = ProgrammeFixtures.Programme(new List<CostCentre> { costCentre }, new List<PermanentResource> { permanent });

        // Two phases share the ten working days; the weekend opens the second one.
        var task = programme.TaskMap[0];
        Assert.Equal(Monday.AddDays(4), ((DateTime)task.FinishDateTime).Date);
        Assert.Equal(Monday.AddDays(5), ((DateTime)programme.TaskMap[1].StartDateTime).Date);
        // Five 8-hour days make 144000 seconds, and both duration costs below are traced from this
        // value.
        Assert.True(task.TryGetTotalWorkSecondsForPeriod(out var seconds));
        Assert.Equal(5 * 8 * 3600, seconds);

        Assert.Equal(1500, task.GetBudgetedCosts());
        // 144000 seconds is 40 hours, at 50 per hour.
        Assert.Equal(40 * 50, ((IBudget)costCentre).GetDurationCost(seconds));
        // The 40 hours count as 5 working days, times allocNum 2 and rate 20, giving 200 within a
        // tolerance of 3 decimal places.
        Assert.Equal(5 * 2 * 20, ((IBudget)permanent).GetDurationCost(seconds), 3);

        // A non-working exception on Wednesday takes that day out.
        programme.DefaultCalendar.Exceptions.Add(new CalendarException(false, Monday.AddDays(2), Monday.AddDays(3), null));
        // From Monday to Sunday, only four 8-hour weekdays remain once Wednesday is removed.
        Assert.Equal(4 * 8 * 3600, programme.DefaultCalendar.GetTotalWorkSecondsForPeriod(Monday, Monday.AddDays(6)));
        Assert.Equal(WorkingDayType.Exception, programme.DefaultCalendar.GetDayWorkDurationForDay(Monday.AddDays(2), Monday, Monday.AddDays(7)).WorkingDayType);
    }

    [Fact]
    public void TaskBimLinksResolveToTheModelsInstanceIds()
    {
        // Entities 0 and 2 are walls, 1 a slab, 3 a part of wall 0.
        var model = Tower(0, 1, 0);
        var walls = Walls();
        var instanceIds = InstanceIdsMatching(model, walls);
        // The link names "V01_Tower.ifc" while the model is "V02_Tower.ifc", yet the assertion
        // below expects the names to match.
        var searchLinks = new TaskSearchSetBimLinks("V01_Tower.ifc", TaskIfcBehaviourType.Search, model.ModelLinker.GetSaveInstanceIds(instanceIds), walls);
        Assert.Equal(new[] { 0, 1, 3, 4 }, searchLinks.GetLinkedInstances(model).OrderBy(id => id));
        Assert.True(model.Data.ModelFileName.MatchesName(searchLinks.ManagedModelName));

        var manualLinks = new TaskManualBimLinks("Tower.ifc", TaskIfcBehaviourType.LinkOnly, new[] { 2 });
        // Manual links return the stored instance ids as given, with no search.
        Assert.Equal(new[] { 2 }, manualLinks.GetLinkedInstances(model));

        // Any-of clauses alone match on their own, whatever the any-of mode.
        var slabs = new PropertySearchSet { anyOfThese = new[] { new PropertySearchClause("Identity.Type", "equals", "SLAB") } };
        // This yields entity ids, not instance ids: entity 1 alone is a slab.
        Assert.Equal(new[] { 1 }, slabs.GetMatchingEntityIds(model.BimPropertiesHandler));
    }

    [Fact]
    public void ASearchSetPassesOverAPropertyWhoseValueIsMissing()
    {
        // Entity 2's value index points past the values: the search finds wall 0 (and its part) only.
        Assert.Equal(new[] { 0, 1, 4 }, InstanceIdsMatching(Tower(0, 1, 2), Walls()).OrderBy(id => id));
    }

    /// <summary>Entities 0, 1 and 2 take the Identity.Type values "Wall" or "Slab" at the given indices, 3 is a part of
    /// entity 0; instances 0..4 belong to entities 0, 0, 1, 2, 3.</summary>
    private static TestModel Tower(params int[] typeValueIndices) => new TestModel("V02_Tower.ifc",
        new Bim360PropertiesHandlerCommon(new Bim360PropertiesCommon(
            new object[] { "Wall", "Slab" },
            new[] { new Bim360Attribute("Identity", "Type", "", true, new[] { 0, 1, 2 }, typeValueIndices) },
            null,
            new Bim360HierarchyNode(-1, "root", new[] { new Bim360HierarchyNode(0, "W1", new[] { new Bim360HierarchyNode(3, "part", null) }) }))),
        0, 0, 1, 2, 3);

    /// <summary>
    /// The clause compares against "WALL" while the model stores "Wall", so these tests expect
    /// equals to ignore case.
    /// </summary>
    private static PropertySearchSet Walls() =>
        new PropertySearchSet { allOfThese = new[] { new PropertySearchClause("Identity.Type", "equals", "WALL") } };

    private static List<int> InstanceIdsMatching(TestModel model, PropertySearchSet searchSet)
    {
        var instanceIds = new List<int>();
        // Maps matching entity ids to their instance ids through the model's linker, filling the
        // list.
        model.ModelLinker.EntityIdsToInstanceIds(searchSet.GetMatchingEntityIds(model.BimPropertiesHandler), instanceIds);
        return instanceIds;
    }

    [Fact]
    public void AProgrammeOverAWeekendIsCreatedWithOnePhase()
    {
        // The span covers only Saturday and Sunday.
        var programme = new Programme("Weekend", null, Monday.AddDays(5), Monday.AddDays(6), ProgrammeFixtures.Calendar(), 2);
        Assert.Equal("Phase 1", Assert.Single(programme.Tasks).Name);
    }

    [Fact]
    public void ACreatedTaskWhoseIdIsTakenIsNotLeftUnderItsParent()
    {
        var programme = ProgrammeFixtures.Programme();
        // Besides returning null, the failed creation must leave no child under task 0.
        Assert.Null(new ProgrammeTaskCreateData(0, 1, "T1", "Copy", Monday, Monday.AddDays(1), null).CreateTask(programme));
        Assert.Empty(programme.TaskMap[0].ChildTasks);
    }
}
