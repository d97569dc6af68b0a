/*
 * Tests the round trip of the programme export: the fixture programme is exported to TSV files in
 * a fresh temporary folder, tasks.tsv is edited as text, and a new ProgrammeExporter over the same
 * programme and recording controller imports it. Import must come before Apply. A refused row
 * shows in HasErrors and TaskContext.Errors, while Apply hands the accepted changes to the
 * controller. The last test checks that ProgrammeExportReferences gives BimLinkContext a separate
 * copy of a model's task-linked instances.
 */
using System;
using System.IO;
using System.Linq;
using ProgrammeExport;
using Xunit;

public class ProgrammeExportTests
{
    [Fact]
    public void ExportedTasksComeBackAsChangesAndBadRowsAreRefused()
    {
        var programme = ProgrammeFixtures.Programme();
        var controller = new RecordingProgrammeDataController { CurrentProgramme = programme };
        var directory = Directory.CreateTempSubdirectory().FullName;
        new ProgrammeExporter(programme, controller, new NoModels()).Export(directory);
        foreach (var name in new[] { "tasks", "searchsets", "manualsets" })
            Assert.True(File.Exists(Path.Combine(directory, name + ".tsv")));

        // Edit the file as a user would: rename task 0, delete task 1, create task 7 under task 0,
        // and update a task that does not exist.
        var path = Path.Combine(directory, "tasks.tsv");
        // Row 0 is the header. Column looks names up in it and returns -1 for an unknown name, so
        // a renamed header would make the indexing below throw.
        var rows = File.ReadAllLines(path).Select(line => line.Split('\t')).ToList();
        int Column(string name) => Array.IndexOf(rows[0], name);
        // The header plus one row for each of the fixture's two tasks, 0 and 1.
        Assert.Equal(3, rows.Count);
        rows[1][Column("ActionName")] = "Update";
        rows[1][Column("Name")] = "Groundworks";
        rows[2][Column("ActionName")] = "Delete";
        // Cloned after row 1 was edited, so the new row starts with the name Groundworks before
        // its action and ids are overwritten.
        var created = (string[])rows[1].Clone();
        created[Column("ActionName")] = "Create";
        created[Column("TaskId")] = "7";
        created[Column("ParentTaskId")] = "0";
        // Still marked Update from row 1, but for task 99, which the fixture programme does not
        // have.
        var missing = (string[])rows[1].Clone();
        missing[Column("TaskId")] = "99";
        // The row for task 99 is written last so that SkipLast(1) below can remove just that row.
        File.WriteAllLines(path, rows.Append(created).Append(missing).Select(row => string.Join('\t', row)));

        var importer = new ProgrammeExporter(programme, controller, new NoModels());
        Assert.True(importer.Import(directory));
        Assert.True(importer.HasErrors);
        // Import still returns true; the unknown id 99 is the only error, and creating task 7
        // under task 0 is accepted.
        Assert.Equal(new[] { ProgrammeExport.Task.Action.Update.MissingTaskError(99) }, importer.TaskContext.Errors);

        // The same importer reads the files again, and the error from the first import is not
        // expected to remain.
        File.WriteAllLines(path, File.ReadAllLines(path).SkipLast(1));
        Assert.True(importer.Import(directory));
        Assert.False(importer.HasErrors);
        importer.Apply();

        // The controller receives the edit, the removal and the creation in that order, matching
        // the order of the rows in the file.
        var edit = Assert.IsType<ProgrammeTaskEditData>(controller.Applied[0]);
        Assert.Equal((0, "Groundworks"), (edit.UniqueId, edit.TaskName));
        Assert.Equal(1, Assert.IsType<ProgrammeTaskRemoveData>(controller.Applied[1]).UniqueId);
        var create = Assert.IsType<ProgrammeTaskCreateData>(controller.Applied[2]);
        Assert.Equal((7, 0), (create.UniqueId, create.ParentTaskId));
        // The unedited searchsets and manualsets files add no BIM link assignments.
        Assert.Equal(3, controller.Applied.Count);
    }

    [Fact]
    public void AnUpdatedTaskKeepsItsEmptyPdsFieldThroughTheFile()
    {
        var programme = ProgrammeFixtures.Programme();
        var task = programme.Tasks[0];
        // Zone has an empty value, which must survive the export, the parsing of the file and the
        // resulting edit.
        task.PdsFields = new System.Collections.Generic.Dictionary<string, string> { ["Area"] = "North", ["Zone"] = "" };
        programme.AddPdsFields(task);
        var controller = new RecordingProgrammeDataController { CurrentProgramme = programme };
        var directory = Directory.CreateTempSubdirectory().FullName;
        new ProgrammeExporter(programme, controller, new NoModels()).Export(directory);

        // The user renames the task in the file and marks it for update.
        var path = Path.Combine(directory, "tasks.tsv");
        var rows = File.ReadAllLines(path).Select(line => line.Split('\t')).ToList();
        int Column(string name) => Array.IndexOf(rows[0], name);
        var row = rows.FindIndex(r => r[Column("TaskId")] == task.UniqueId.ToString());
        rows[row][Column("ActionName")] = "Update";
        rows[row][Column("Name")] = "Groundworks";
        File.WriteAllLines(path, rows.Select(r => string.Join('\t', r)));

        var importer = new ProgrammeExporter(programme, controller, new NoModels());
        Assert.True(importer.Import(directory));
        Assert.False(importer.HasErrors);
        importer.Apply();
        var edit = Assert.IsType<ProgrammeTaskEditData>(Assert.Single(controller.Applied));
        // The fields are sorted by key so that dictionary order cannot affect the comparison.
        Assert.Equal(new[] { ("Area", "North"), ("Zone", "") }, edit.PdsFields.value.OrderBy(f => f.Key).Select(f => (f.Key, f.Value)));
    }

    [Fact]
    public void ExportReferencesHandBackTheTaskLinkedInstancesOfAModel()
    {
        var model = new TestModel("V01_Tower.ifc", null, 0, 1, 2);
        var visibility = new TaskVisibility();
        visibility.ModelLinkedInstances[model] = new System.Collections.Generic.HashSet<int> { 1, 2 };
        // The object manager is built from null and holds no models, so looking a model up by name
        // fails.
        var references = new ProgrammeExportReferences(new ProjectObjectManager(null), visibility);

        Assert.False(references.ModelExists("V01_Tower.ifc", out var found));
        Assert.Null(found);
        // The export works on its own copy of the linked set.
        var instances = new BimLinkContext(references).GetOrCreateModelInstances(model);
        Assert.Equal(new[] { 1, 2 }, instances.OrderBy(i => i));
        Assert.NotSame(visibility.ModelLinkedInstances[model], instances);
        // A model with no entry in ModelLinkedInstances gives an empty set, not null.
        Assert.Empty(new BimLinkContext(references).GetOrCreateModelInstances(new TestModel("Other.ifc", null)));
    }
}
