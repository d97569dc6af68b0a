// Part of the backend stand-in: the programme conversion's reader of Primavera XER files, plain text of tab-separated
// tables ("%T" names a table, "%F" its fields, "%R" a row). It writes the programme JSON the app reads (its Programme
// shape): the activities (TASK) with their target dates and calendars, the WBS nodes (PROJWBS, but the project's own
// node) as summary tasks spanning the activities under them, parents, predecessors and successors (TASKPRED), and the
// calendars (CALENDAR: each weekday's working hours and the exception days that clndr_data holds).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Backend;

public static class Xer
{
    /// <summary>The rows of each table of the text, as field to value.</summary>
    static Dictionary<string, List<Dictionary<string, string>>> Tables(string text)
    {
        var tables = new Dictionary<string, List<Dictionary<string, string>>>();
        List<Dictionary<string, string>> rows = null;
        string[] fields = null;
        foreach (var cells in text.Split('\n').Select(l => l.TrimEnd('\r').Split('\t')))
        {
            if (cells[0] == "%T") tables[cells[1]] = rows = new();
            else if (cells[0] == "%F") fields = cells[1..];
            else if (cells[0] == "%R") rows.Add(fields.Zip(cells[1..]).ToDictionary(p => p.First, p => p.Second));
        }
        return tables;
    }

    static string Date(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
    static JsonObject Link(int item1, int item2) => new() { ["item1"] = item1, ["item2"] = item2 };

    /// <summary>The working ranges "(s|08:00|f|16:00)" of a piece of clndr_data, as times on a day.</summary>
    static JsonArray Ranges(string data) => new(Regex.Matches(data, @"s\|(\d+:\d+)\|f\|(\d+:\d+)").Select(m => (JsonNode)new JsonArray(
        Date(new DateTime(2000, 1, 3).Add(TimeSpan.Parse(m.Groups[1].Value))), Date(new DateTime(2000, 1, 3).Add(TimeSpan.Parse(m.Groups[2].Value))))).ToArray());

    /// <summary>The pieces of clndr_data that start with each match of the pattern, by the match's number.</summary>
    static IEnumerable<(int, string)> Pieces(string data, string pattern)
    {
        var marks = Regex.Matches(data, pattern);
        return marks.Select((m, i) => (int.Parse(m.Groups[1].Value), data[m.Index..(i + 1 < marks.Count ? marks[i + 1].Index : data.Length)]));
    }

    static JsonObject Calendar(Dictionary<string, string> row)
    {
        var data = row.GetValueOrDefault("clndr_data") ?? "";
        var split = data.IndexOf("Exceptions()", StringComparison.Ordinal);
        var week = Pieces(split < 0 ? data : data[..split], @"\(0\|\|([1-7])\(\)\(").ToDictionary(p => p.Item1, p => Ranges(p.Item2));
        int Minutes(string field) => (int)(double.Parse(row.GetValueOrDefault(field) ?? "0", CultureInfo.InvariantCulture) * 60);
        return new JsonObject
        {
            ["Name"] = row.GetValueOrDefault("clndr_name"), ["UniqueId"] = int.Parse(row["clndr_id"]),
            // XER numbers the weekdays from Sunday, 1 to 7; TypeOfDay 2 is Working, 3 NonWorking.
            ["Days"] = new JsonArray(Enumerable.Range(1, 7).Select(d => (JsonNode)new JsonObject
            {
                ["DayOfWeek"] = d - 1, ["TypeOfDay"] = week.GetValueOrDefault(d)?.Count > 0 ? 2 : 3, ["Times"] = week.GetValueOrDefault(d) ?? new JsonArray(),
            }).ToArray()),
            ["MinutesPerDay"] = Minutes("day_hr_cnt"), ["MinutesPerWeek"] = Minutes("week_hr_cnt"), ["MinutesPerMonth"] = Minutes("month_hr_cnt"), ["MinutesPerYear"] = Minutes("year_hr_cnt"),
            // An exception day is a day number from 1899-12-30; with working ranges it is a working day.
            ["Exceptions"] = new JsonArray(split < 0 ? Array.Empty<JsonNode>() : Pieces(data[split..], @"\(0\|\|\d+\(d\|(\d+)\)\(").OrderBy(p => p.Item1).Select(p =>
            {
                var day = new DateTime(1899, 12, 30).AddDays(p.Item1);
                var ranges = Ranges(p.Item2);
                return (JsonNode)new JsonObject { ["IsWorkingDay"] = ranges.Count > 0, ["StartDate"] = Date(day), ["EndDate"] = Date(day.AddDays(1)), ["Ranges"] = ranges };
            }).ToArray()),
        };
    }

    /// <summary>The programme JSON of an XER file's text and name; a FormatException when it holds no activities.</summary>
    public static JsonObject Programme(string text, string fileName)
    {
        var tables = Tables(text);
        if (!tables.TryGetValue("TASK", out var activities) || activities.Count == 0) throw new FormatException("The file holds no TASK table");
        DateTime When(string value) => DateTime.ParseExact(value, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        var calendars = tables.GetValueOrDefault("CALENDAR") ?? new();
        var wbs = (tables.GetValueOrDefault("PROJWBS") ?? new()).Where(w => w.GetValueOrDefault("proj_node_flag") != "Y").ToDictionary(w => w["wbs_id"]);
        // A WBS node keeps its id unless an activity has it.
        var taskIds = activities.Select(a => int.Parse(a["task_id"])).ToHashSet();
        var next = taskIds.Concat(wbs.Keys.Select(int.Parse)).Max() + 1;
        var wbsIds = wbs.Keys.ToDictionary(k => k, k => taskIds.Contains(int.Parse(k)) ? next++ : int.Parse(k));
        var spans = new Dictionary<string, (DateTime Start, DateTime Finish)>();
        var programme = new JsonObject { ["Created"] = false, ["FilePath"] = fileName, ["Name"] = tables.GetValueOrDefault("PROJECT")?.FirstOrDefault()?.GetValueOrDefault("proj_short_name") };
        JsonArray tasks = new(), parents = new(), predecessors = new(), successors = new(), taskCalendars = new();
        foreach (var a in activities)
        {
            var (id, start, finish) = (int.Parse(a["task_id"]), When(a["target_start_date"]), When(a["target_end_date"]));
            var task = new JsonObject { ["UniqueId"] = id, ["Name"] = a.GetValueOrDefault("task_name"), ["StartDateTime"] = Date(start), ["FinishDateTime"] = Date(finish) };
            if (double.TryParse(a.GetValueOrDefault("target_drtn_hr_cnt"), NumberStyles.Float, CultureInfo.InvariantCulture, out var hours)) task["DurationText"] = $"{hours:f1}h";
            tasks.Add(task);
            if (int.TryParse(a.GetValueOrDefault("clndr_id"), out var calendar)) taskCalendars.Add(Link(id, calendar));
            var parent = a.GetValueOrDefault("wbs_id");
            if (parent != null && wbs.ContainsKey(parent)) parents.Add(Link(id, wbsIds[parent]));
            for (; parent != null && wbs.TryGetValue(parent, out var node); parent = node.GetValueOrDefault("parent_wbs_id"))
                spans[parent] = spans.TryGetValue(parent, out var s) ? (s.Start < start ? s.Start : start, s.Finish > finish ? s.Finish : finish) : (start, finish);
        }
        // WBS nodes with no activity under them have no dates, and are left out.
        foreach (var (key, span) in spans)
        {
            tasks.Add(new JsonObject { ["UniqueId"] = wbsIds[key], ["Name"] = wbs[key].GetValueOrDefault("wbs_name"), ["StartDateTime"] = Date(span.Start), ["FinishDateTime"] = Date(span.Finish) });
            if (wbs[key].GetValueOrDefault("parent_wbs_id") is { } up && wbs.ContainsKey(up)) parents.Add(Link(wbsIds[key], wbsIds[up]));
        }
        // Links to activities of other projects (not in the file) are left out.
        foreach (var (task, pred) in (tables.GetValueOrDefault("TASKPRED") ?? new()).Select(p => (int.Parse(p["task_id"]), int.Parse(p["pred_task_id"]))).Where(l => taskIds.Contains(l.Item1) && taskIds.Contains(l.Item2)))
        {
            predecessors.Add(Link(task, pred));
            successors.Add(Link(pred, task));
        }
        var starts = tasks.Select(t => t["StartDateTime"].GetValue<string>()).Order();
        var finishes = tasks.Select(t => t["FinishDateTime"].GetValue<string>()).Order();
        programme["StartDateTime"] = starts.First();
        programme["FinishDateTime"] = finishes.Last();
        var fallback = calendars.FirstOrDefault(c => c.GetValueOrDefault("default_flag") == "Y") ?? calendars.FirstOrDefault();
        if (fallback != null) programme["DefaultCalendarLink"] = Link(0, int.Parse(fallback["clndr_id"]));
        programme["Tasks"] = tasks;
        programme["Calendars"] = new JsonArray(calendars.Select(c => (JsonNode)Calendar(c)).ToArray());
        programme["TaskParents"] = parents;
        programme["TaskPredecessors"] = predecessors;
        programme["TaskSuccessors"] = successors;
        programme["TaskCalendars"] = taskCalendars;
        return programme;
    }
}
