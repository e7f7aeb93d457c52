// Stand-in for Windows' UIAutomationTypes: the identifiers that the probe names.
namespace System.Windows.Automation {
public class AutomationPattern {}
/// <summary>
/// Unlike the real class, these instances carry no Id or ProgrammaticName.
/// </summary>
public class ControlType {
 public static readonly ControlType Button=new ControlType(),Edit=new ControlType(),ComboBox=new ControlType(),ListItem=new ControlType(),MenuItem=new ControlType(),TabItem=new ControlType(),CheckBox=new ControlType(),RadioButton=new ControlType(),Slider=new ControlType(),TreeItem=new ControlType(),DataItem=new ControlType(),Hyperlink=new ControlType(),ToolBar=new ControlType(),HeaderItem=new ControlType(),Text=new ControlType(),Document=new ControlType(),Group=new ControlType(),Pane=new ControlType(),Custom=new ControlType();
}}
