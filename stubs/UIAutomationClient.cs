// Stand-in for Windows' UI Automation client: the element trees of the desktop that $DESKTOP_SCENE describes.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Automation.Text;
namespace System.Windows.Automation {
public class AutomationElement {
 public struct AutomationElementInformation { internal Rect R; internal ControlType T; public Rect BoundingRectangle{get{return R;}} public ControlType ControlType{get{return T;}} }
 internal string H;internal int D;internal bool F;internal Rect[] Sel;internal AutomationElement Up;internal List<AutomationElement> Kids=new List<AutomationElement>();
 public AutomationElementInformation Current{get;internal set;}
 public static AutomationElement FromHandle(IntPtr h){return Load().First(e=>e.H==h.ToString()&&e.D==0);}
 public static AutomationElement FocusedElement{get{return Load().FirstOrDefault(e=>e.F);}}
 public bool TryGetCurrentPattern(AutomationPattern p,out object o){o=p==TextPattern.Pattern&&Sel!=null?new TextPattern{S=Sel}:null;return o!=null;}
 /// <summary>
 /// Compares references, whereas the real operator compares runtime IDs; every lookup here rereads
 /// the scene into new objects, so two lookups of one element are never equal.
 /// </summary>
 public static bool operator==(AutomationElement a,AutomationElement b){return (object)a==(object)b;}
 public static bool operator!=(AutomationElement a,AutomationElement b){return (object)a!=(object)b;}
 static Rect R(string[] f,int i){double l=double.Parse(f[i]),t=double.Parse(f[i+1]);return new Rect(l,t,double.Parse(f[i+2])-l,double.Parse(f[i+3])-t);}
 static List<AutomationElement> Load(){
  var all=new List<AutomationElement>();
  foreach(var f in File.ReadAllLines(Environment.GetEnvironmentVariable("DESKTOP_SCENE")).Select(l=>l.Split(new[]{' '},StringSplitOptions.RemoveEmptyEntries)).Where(f=>f.Length>7&&f[0]=="element")){
   var e=new AutomationElement{H=f[1],D=int.Parse(f[2]),F=f.Contains("focus"),Current=new AutomationElementInformation{T=(ControlType)typeof(ControlType).GetField(f[3]).GetValue(null),R=R(f,4)}};
   int s=Array.IndexOf(f,"sel");if(s>0)e.Sel=Enumerable.Range(0,(f.Length-s-1)/4).Select(i=>R(f,s+1+i*4)).ToArray();
   e.Up=all.LastOrDefault(u=>u.H==e.H&&u.D==e.D-1);if(e.Up!=null)e.Up.Kids.Add(e);
   all.Add(e);
  }
  return all;
 }
}
public class TreeWalker {
 public static readonly TreeWalker RawViewWalker=new TreeWalker();
 public AutomationElement GetFirstChild(AutomationElement e){return e.Kids.FirstOrDefault();}
 public AutomationElement GetNextSibling(AutomationElement e){if(e.Up==null)return null;var k=e.Up.Kids;int i=k.IndexOf(e)+1;return i<k.Count?k[i]:null;}
 /// <summary>
 /// Gives null for a depth-0 element, where the real walker returns the desktop root element.
 /// </summary>
 public AutomationElement GetParent(AutomationElement e){return e.Up;}
}
public class TextPattern {
 public static readonly AutomationPattern Pattern=new AutomationPattern();
 internal Rect[] S;
 public TextPatternRange[] GetSelection(){return S.Select(r=>new TextPatternRange{R=new[]{r}}).ToArray();}
}}
namespace System.Windows.Automation.Text {
public class TextPatternRange { internal Rect[] R; public Rect[] GetBoundingRectangles(){return R;} }
}
