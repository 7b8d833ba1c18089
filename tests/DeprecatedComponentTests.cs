/*
 * Opens one definition built only from the obsolete components and checks that they still read
 * their inputs, build GPT inputs and emit values. They have no leading function input, so the test
 * value is input 2 and the bounds are inputs 4 and 5. The obsolete instruction component carries
 * the function name and description itself. A one-shot value still passes through after Debug is
 * cleared.
 */
using ai_assistants.Deprecated;
using ai_assistants.GPTInputs;
using ai_assistants_gh.Deprecated;
using Xunit;

/// <summary>An old definition made of the deprecated components, which still load by their GUIDs.</summary>
public class DeprecatedComponentTests
{
    [Fact]
    public void OldDefinitionStillSolves()
    {
        var doc = Gh.Open(
            Gh.Component<Component_Instruction_OBSOLETE>("instruction", "0=Design boxes.", "1=make_box", "2=Makes a box."),
            Gh.Component<Component_InputString_OBSOLETE>("colour", "0=colour", "1=Colour.", "2=red", "4=red", "4=blue"),
            Gh.Component<Component_InputNumber_OBSOLETE>("width", "0=width", "1=Width.", "2=2", "4=1", "5=3"),
            Gh.Component<Component_InputNumber_OBSOLETE>("above", "0=width", "1=Width.", "2=5", "4=1"),
            Gh.Component<Component_InputBool_OBSOLETE>("hollow", "0=hollow", "1=Hollow.", "2=true"),
            Gh.Component<Component_InputArray_OBSOLETE>("colours", "0=colours", "1=Colours.", "2<-colour:0", "4=1"),
            Gh.Component<Component_InputArray_OBSOLETE>("crossed", "0=colours", "1=Colours.", "2<-colour:0", "4=3", "5=2"),
            Gh.Component<Component_Result_OBSOLETE>("result", "0=volume", "1=2.456"),
            Gh.Component<Component_Result_OBSOLETE_2>("result2", "0=make_box", "1=volume", "1=area", "2=8", "2=12.5"));
        var instruction = doc.Get<Component_Instruction_OBSOLETE>("instruction");
        Assert.Equal(("Design boxes.", "make_box", "Makes a box."), (instruction.InstructionText, instruction.FunctionName, instruction.FunctionDescription));
        Assert.Equal(new[] { "red", "blue" }, Assert.IsType<GPTInputString>(doc.Get<Component_InputString_OBSOLETE>("colour").Input).Enum);
        Assert.Equal(3.0, Assert.IsType<GPTInputNumber>(doc.Get<Component_InputNumber_OBSOLETE>("width").Input).MaxValue);
        Assert.Equal(new[] { "5" }, doc.Get<Component_InputNumber_OBSOLETE>("above").Out(0));
        Assert.True(Assert.IsType<GPTInputBool>(doc.Get<Component_InputBool_OBSOLETE>("hollow").Input).Value);
        var colours = doc.Get<Component_InputArray_OBSOLETE>("colours");
        Assert.Equal(new[] { "red" }, colours.Out(0));
        Assert.Equal(1, Assert.IsType<GPTInputArray>(colours.Input).MinItems);
        var crossed = doc.Get<Component_InputArray_OBSOLETE>("crossed");
        Assert.Null(crossed.Input);
        // Errors(), not Warnings(): the obsolete array component reports crossed item limits as an
        // error, where the current one warns.
        Assert.Equal(new[] { "Check values of min and max items." }, crossed.Errors());
        // Result values are written as strings into a JSON object. 2.456 becomes "2.46", 12.5
        // becomes "12.50" and 8 stays "8".
        Assert.Equal("{\"volume\":\"2.46\"}", doc.Get<Component_Result_OBSOLETE>("result").GPTResult);
        var result2 = doc.Get<Component_Result_OBSOLETE_2>("result2");
        // Names on input 1 are paired in order with values on input 2, and input 0 gives the
        // function name.
        Assert.Equal(("make_box", "{\"volume\":\"8\",\"area\":\"12.50\"}"), (result2.Function, result2.GPTResult));

        // Same one-shot path as the current components: 2.75 is emitted for this solution.
        var width = doc.Get<Component_InputNumber_OBSOLETE>("width");
        width.Debug = false;
        width.Value = "2.75";
        Gh.Solve();
        Assert.Equal(new[] { "2.75" }, width.Out(0));
    }
}
