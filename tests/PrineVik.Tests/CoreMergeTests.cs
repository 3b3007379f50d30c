/*
 * Tests three-way merging of parsed exports. Window writes a window export in which each control
 * appears in its forward type, its instance declaration, the create statement, the Control[] list,
 * the destroy statement and its own type block. Session parses file1, base and file2 under one
 * name, compares them, and auto-merges before returning. Script joins the merged lines of the
 * create or destroy script, found by key.
 */
using System.Text;
using PrineVik.Core.Compare;
using PrineVik.Core.Merge;
using PrineVik.Core.Parsing;

namespace PrineVik.Tests;

public class CoreMergeTests
{
    /// <summary>A window export holding <paramref name="controls"/>, each declared, created, listed, destroyed and typed.</summary>
    static string Window(params string[] controls) => string.Join("\r\n", [
        "$PBExportHeader$w_main.srw", "forward", "global type w_main from window", "end type",
        .. controls.SelectMany(c => new[] { $"type {c} from commandbutton within w_main", "end type" }),
        "end forward", "", "global type w_main from window", "integer width = 800",
        .. controls.Select(c => $"{c} {c}"),
        "end type", "global w_main w_main", "", "on w_main.create",
        .. controls.Select(c => $"this.{c}=create {c}"),
        "this.Control[]={" + string.Join(",&\r\n", controls.Select(c => "this." + c)) + "}", "end on", "", "on w_main.destroy",
        .. controls.Select(c => $"destroy(this.{c})"),
        "end on", "",
        .. controls.SelectMany(c => new[] { $"type {c} from commandbutton within w_main", $"string text = \"{c}\"", "end type", "" })]);

    static ThreeWayMergeSession Session(string file1, string @base, string file2, string name)
    {
        var session = new ThreeWayMergeSession(ThreeWayComparer.Compare(
            ParserRegistry.ParseBytes(Encoding.ASCII.GetBytes(file1), name),
            ParserRegistry.ParseBytes(Encoding.ASCII.GetBytes(@base), name),
            ParserRegistry.ParseBytes(Encoding.ASCII.GetBytes(file2), name), new CompareOptions()));
        session.AutoMerge();
        return session;
    }

    static string Script(ThreeWayMergeSession session, string which) =>
        string.Join("\n", session.MergedLines($"script:w_main.{which}"));

    [Fact]
    public void Controls_each_side_added_are_created_listed_and_destroyed_and_a_left_out_one_is_not()
    {
        // Base has cb_1; one side adds cb_2 and the other cb_3, and both additions must reach
        // create, the Control[] list and destroy.
        var both = Session(Window("cb_1", "cb_2"), Window("cb_1"), Window("cb_1", "cb_3"), "w_main.srw");
        var (create, destroy) = (Script(both, "create"), Script(both, "destroy"));
        foreach (var control in new[] { "cb_2", "cb_3" })
        {
            Assert.Contains($"this.{control}=create {control}", create);
            // The text after Control[]= is the list, so this checks that each control is listed,
            // not only created.
            Assert.Contains($"this.{control}", create.Split("Control[]=")[1]);
            Assert.Contains($"destroy(this.{control})", destroy);
        }

        // Only file1 adds cb_2. Taking its properties node from Base, where cb_2 is absent, also
        // drops it from the create and destroy scripts.
        var one = Session(Window("cb_1", "cb_2"), Window("cb_1"), Window("cb_1"), "w_main.srw");
        one.Take("properties:cb_2", MergeSide.Base);
        Assert.DoesNotContain("cb_2", Script(one, "create"));
        Assert.DoesNotContain("cb_2", Script(one, "destroy"));
    }

    [Fact]
    public void Apply_takes_the_merged_side_over_a_hand_edit()
    {
        // An ini file where only file1 changes x to 2, so auto-merge takes x=2. The hand edit then
        // replaces the section, and Apply puts the merged side's lines back over it.
        var session = Session("[a]\r\nx=2\r\ny=1\r\n", "[a]\r\nx=1\r\ny=1\r\n", "[a]\r\nx=1\r\ny=1\r\n", "app.ini");
        session.Edit("section:a", ["[a]", "typed"]);
        session.Apply("section:a");
        Assert.Equal(["[a]", "x=2", "y=1"], session.MergedLines("section:a"));
    }
}
