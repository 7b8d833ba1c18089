/*
 * Opens small Grasshopper definitions with Gh.Open and reads the solved components back with
 * doc.Get by id. Inputs are given as "index=value" strings or as "index<-source:output" wires, and
 * a repeated index such as "5=red" and "5=blue" gives that input several values in order. Each
 * test checks the GPT input that is built, output 0, and the exact list of warnings. Each input
 * test then clears Debug, sets Value and calls Gh.Solve to check the one-shot value path.
 */
using System.Linq;
using ai_assistants.GPTInputs;
using ai_assistants.GUI;
using Xunit;

/// <summary>Instruction, function and input components, opened from definitions by the Grasshopper stand-in.</summary>
public class DefinitionComponentTests
{
    /// <summary>
    /// An instruction with text keeps both the text and the dynamic flag from input 1. One opened
    /// with no inputs still solves, with an empty InstructionText.
    /// </summary>
    [Fact]
    public void DefineInstructionKeepsTextAndDynamicFlagAndWarnsWithoutText()
    {
        var doc = Gh.Open(
            Gh.Component<Component_DefineInstruction>("set", "0=Design boxes.", "1=true"),
            Gh.Component<Component_DefineInstruction>("empty"));
        var set = doc.Get<Component_DefineInstruction>("set");
        Assert.Equal("Design boxes.", set.InstructionText);
        Assert.True(set.DynamicInstruction);
        var empty = doc.Get<Component_DefineInstruction>("empty");
        Assert.Equal("", empty.InstructionText);
        // Warnings() is compared as a whole sequence, so any extra warning would fail the test.
        Assert.Equal(new[] { "Instruction required." }, empty.Warnings());
    }

    /// <summary>
    /// A name with a space, "2 boxes", is refused in the same way as a missing description.
    /// </summary>
    [Fact]
    public void DefineFunctionNeedsValidNameAndDescription()
    {
        var doc = Gh.Open(
            Gh.Component<Component_DefineFunction>("valid", "0=make_box", "1=Makes a box."),
            Gh.Component<Component_DefineFunction>("invalid", "0=2 boxes", "1=Makes boxes."),
            Gh.Component<Component_DefineFunction>("undescribed", "0=make_box"));
        var valid = doc.Get<Component_DefineFunction>("valid");
        Assert.Equal(("make_box", "Makes a box."), (valid.FunctionName, valid.FunctionDescription));
        foreach (var (id, warning) in new[] { ("invalid", "Provide a valid name."), ("undescribed", "Description required.") })
        {
            var component = doc.Get<Component_DefineFunction>(id);
            // Both fields are cleared even when only one of them is bad, and each component raises
            // only its own warning.
            Assert.Equal(("", ""), (component.FunctionName, component.FunctionDescription));
            Assert.Equal(new[] { warning }, component.Warnings());
        }
    }

    [Fact]
    public void InputStringBuildsItsInputAndEmitsAOneShotValue()
    {
        // Inputs are read back as 0 function, 1 name, 2 description, 3 test value, 4 required flag
        // and 5 the allowed values.
        var doc = Gh.Open(
            Gh.Component<Component_InputString>("colour", "0=make_box", "1=colour", "2=Colour of the box.", "3=red", "4=true", "5=red", "5=blue"),
            Gh.Component<Component_InputString>("bad", "0=make_box", "1=my colour", "2=Colour.", "3=red"));
        var colour = doc.Get<Component_InputString>("colour");
        var input = Assert.IsType<GPTInputString>(colour.Input);
        Assert.Equal(("colour", "Colour of the box.", "red", true), (input.Name, input.Description, input.Value, input.Required));
        Assert.Equal(new[] { "red", "blue" }, input.Enum);
        Assert.Equal(("make_box", "colour"), (colour.Function, colour.InputName));
        // While Debug is still as opened, output 0 carries the test value "red".
        Assert.Equal(new[] { "red" }, colour.Out(0));
        var bad = doc.Get<Component_InputString>("bad");
        // An invalid name such as "my colour" leaves Input null, so a caller must check for null
        // before reading it.
        Assert.Null(bad.Input);
        Assert.Equal(new[] { "Provide a valid name." }, bad.Warnings());

        // As Functions sets it: the value is emitted for one solution, then the inputs count again.
        colour.Debug = false;
        // "green" replaces "red" for exactly one Gh.Solve. The solution sets Debug back to true,
        // and the next Solve emits the test value "red" again.
        colour.Value = "green";
        Gh.Solve();
        Assert.Equal(new[] { "green" }, colour.Out(0));
        Assert.True(colour.Debug);
        Gh.Solve();
        Assert.Equal(new[] { "red" }, colour.Out(0));
    }

    [Fact]
    public void InputNumberChecksItsIntervalAndEmitsAOneShotValue()
    {
        // Inputs 5 and 6 are the minimum and maximum. "outside" has test value 4 against 1..3 and
        // is refused. "unlimited" has no bounds and emits -40. "above" has only a minimum of 1 and
        // emits 5.
        var doc = Gh.Open(
            Gh.Component<Component_InputNumber>("inside", "0=f", "1=width", "2=Width.", "3=2.5", "5=1", "6=3"),
            Gh.Component<Component_InputNumber>("outside", "0=f", "1=width", "2=Width.", "3=4", "5=1", "6=3"),
            Gh.Component<Component_InputNumber>("unlimited", "0=f", "1=width", "2=Width.", "3=-40"),
            Gh.Component<Component_InputNumber>("above", "0=f", "1=width", "2=Width.", "3=5", "5=1"),
            Gh.Component<Component_InputNumber>("copy", "0=f", "1=depth", "2=Depth.", "3<-inside:0"));
        var inside = Assert.IsType<GPTInputNumber>(doc.Get<Component_InputNumber>("inside").Input);
        Assert.Equal((2.5, 1.0, 3.0), (inside.Value, inside.MinValue, inside.MaxValue));
        var outside = doc.Get<Component_InputNumber>("outside");
        // A test value outside the interval leaves Input null and emits nothing at all, not the
        // rejected 4.
        Assert.Null(outside.Input);
        Assert.Equal(new[] { "Check that test value belongs to the intended interval of the parameter." }, outside.Warnings());
        Assert.Empty(outside.Out(0));
        Assert.Equal(new[] { "-40" }, doc.Get<Component_InputNumber>("unlimited").Out(0));
        Assert.Equal(new[] { "5" }, doc.Get<Component_InputNumber>("above").Out(0));
        // A GPT input wired into a number parameter is converted to its number.
        Assert.Equal(2.5, Assert.IsType<GPTInputNumber>(doc.Get<Component_InputNumber>("copy").Input).Value);

        // The interval is not applied to the one-shot value: 7.5 lies outside 1..3 yet is emitted.
        outside.Debug = false;
        outside.Value = "7.5";
        Gh.Solve();
        Assert.Equal(new[] { "7.5" }, outside.Out(0));
    }

    [Fact]
    public void InputBoolBuildsItsInputAndEmitsAOneShotValue()
    {
        var doc = Gh.Open(Gh.Component<Component_InputBool>("flag", "0=f", "1=hollow", "2=Hollow box.", "3=true"));
        var flag = doc.Get<Component_InputBool>("flag");
        Assert.True(Assert.IsType<GPTInputBool>(flag.Input).Value);
        flag.Debug = false;
        flag.Value = "false";
        Gh.Solve();
        // The one-shot "false" is parsed and emitted as the boolean's own text, "False", not as
        // the string it was given.
        Assert.Equal(new[] { "False" }, flag.Out(0));
    }

    [Fact]
    public void InputArrayChecksItemCountsAndSplitsAOneShotJsonArray()
    {
        // Array items come from wires into input 3, and inputs 5 and 6 are the minimum and maximum
        // item counts. "unbounded" still builds with one wired item against a minimum of 3.
        // "crossed", with a minimum of 3 above a maximum of 2, is refused.
        var doc = Gh.Open(
            Gh.Component<Component_InputString>("a", "0=f", "1=item", "2=An item.", "3=a"),
            Gh.Component<Component_InputString>("b", "0=f", "1=item", "2=An item.", "3=b"),
            Gh.Component<Component_InputArray>("array", "0=f", "1=items", "2=Items.", "3<-a:0", "3<-b:0", "5=1", "6=3"),
            Gh.Component<Component_InputArray>("unbounded", "0=f", "1=items", "2=Items.", "3<-a:0", "5=3"),
            Gh.Component<Component_InputArray>("crossed", "0=f", "1=items", "2=Items.", "3<-a:0", "5=3", "6=2"));
        var array = doc.Get<Component_InputArray>("array");
        Assert.Equal(new[] { "a", "b" }, array.Out(0));
        var input = Assert.IsType<GPTInputArray>(array.Input);
        // Value holds the first wired item's GPT input, "a", not the whole list, while output 0
        // carries every wired value.
        Assert.Equal(("a", 1, 3), (((GPTInputString)input.Value).Value, input.MinItems, input.MaxItems));
        Assert.NotNull(doc.Get<Component_InputArray>("unbounded").Input);
        var crossed = doc.Get<Component_InputArray>("crossed");
        Assert.Null(crossed.Input);
        Assert.Equal(new[] { "Check values of min and max items." }, crossed.Warnings());

        array.Debug = false;
        // The one-shot value is a JSON array string, split into one output item per element.
        array.Value = "[\"x\", \"y\", \"z\"]";
        Gh.Solve();
        Assert.Equal(new[] { "x", "y", "z" }, array.Out(0));
        // Elements are split as JSON, not on commas. "a, b" stays one item, the nested array comes
        // out as its JSON text "[1, 2]", and "[]" gives an empty output.
        foreach (var (json, items) in new[] { ("[\"a, b\", [1, 2]]", new[] { "a, b", "[1, 2]" }), ("[]", new string[0]) })
        {
            // Debug is cleared again before each one-shot value, because the previous solution set
            // it back.
            array.Debug = false;
            array.Value = json;
            Gh.Solve();
            Assert.Equal(items, array.Out(0));
        }
    }
}
