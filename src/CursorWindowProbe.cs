/*
 * Polls the cursor every 70 ms while the process whose id is the first argument is alive. Each
 * cycle it publishes to a named 352-byte shared-memory block the bounds of the UI element under
 * the cursor, the window holding it, and the focused control's selection rectangles. WindowAt
 * finds the topmost window under the cursor that belongs to another process. DeepestAt descends
 * the UI Automation tree and Classify climbs back up to choose an element. Publish writes every
 * field before it bumps a sequence counter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
class CursorWindowProbe {
const string MapName = @"Local\VisualDesktopSemantic_v4";
[StructLayout(LayoutKind.Sequential)] struct CursorPoint { public int X,Y; }
[StructLayout(LayoutKind.Sequential)] struct ScreenRect { public int Left,Top,Right,Bottom; }

[DllImport("user32.dll")] static extern bool SetProcessDpiAwarenessContext(IntPtr v);
[DllImport("user32.dll")] static extern bool GetCursorPos(out CursorPoint p);
[DllImport("user32.dll")] static extern IntPtr GetTopWindow(IntPtr h);
[DllImport("user32.dll")] static extern IntPtr GetWindow(IntPtr h,uint c);
[DllImport("user32.dll")] static extern bool IsWindowVisible(IntPtr h);
[DllImport("user32.dll")] static extern bool GetWindowRect(IntPtr h,out ScreenRect r);
[DllImport("user32.dll")] static extern uint GetWindowThreadProcessId(IntPtr h,out uint p);
[DllImport("user32.dll",CharSet=CharSet.Unicode)] static extern int GetClassName(IntPtr h,StringBuilder b,int n);
[DllImport("user32.dll")] static extern int GetSystemMetrics(int n);

/// <summary>
/// The right and bottom edges are excluded: a rect from 0 to 100 contains x=99 but not x=100.
/// </summary>
static bool Contains(ScreenRect r,int x,int y){return x>=r.Left&&x<r.Right&&y>=r.Top&&y<r.Bottom;}
static IntPtr WindowAt(int x,int y,int skip){
  // Code 2 steps to the next window in z-order, so the first visible match not owned by skip is
  // the topmost one.
  for(var h=GetTopWindow(IntPtr.Zero);h!=IntPtr.Zero;h=GetWindow(h,2)){if(!IsWindowVisible(h))continue;uint p;GetWindowThreadProcessId(h,out p);if((int)p==skip)continue;ScreenRect r;if(!GetWindowRect(h,out r))continue;if(Contains(r,x,y))return h;}
  return IntPtr.Zero;
}
/// <summary>
/// Desktop and taskbar class names; over these no element is classified and the window flag is
/// published as 0.
/// </summary>
static bool ShellSurface(IntPtr h){
 var sb=new StringBuilder(128);GetClassName(h,sb,sb.Capacity);var c=sb.ToString();
 return c=="Progman"||c=="WorkerW"||c=="Shell_TrayWnd"||c=="Shell_SecondaryTrayWnd";
}
/// <summary>
/// At each of up to 12 levels, picks the child whose bounds contain p and have the smallest area;
/// children that throw are ignored, and the walk stops when no child contains p.
/// </summary>
static AutomationElement DeepestAt(AutomationElement e,Point p){
 var wk=TreeWalker.RawViewWalker;
 for(int d=0;d<12;d++){
  AutomationElement best=null;double bestA=double.MaxValue;
  var child=wk.GetFirstChild(e);
  while(child!=null){try{var rr=child.Current.BoundingRectangle;if(!rr.IsEmpty&&rr.Contains(p)){double a=rr.Width*rr.Height;if(a<bestA){bestA=a;best=child;}}}catch{}child=wk.GetNextSibling(child);}
  if(best==null)break;e=best;
 }
 return e;
}
static bool IsInteractive(ControlType t){return t==ControlType.Button||t==ControlType.Edit||t==ControlType.ComboBox||t==ControlType.ListItem||t==ControlType.MenuItem||t==ControlType.TabItem||t==ControlType.CheckBox||t==ControlType.RadioButton||t==ControlType.Slider||t==ControlType.TreeItem||t==ControlType.DataItem||t==ControlType.Hyperlink||t==ControlType.ToolBar||t==ControlType.HeaderItem;}
static bool IsTextual(ControlType t){return t==ControlType.Text||t==ControlType.Document;}
/// <summary>
/// Climbs at most 5 ancestors and keeps the first match per category, with area limits relative to
/// screen area sa; for 1920x1080, an interactive element must cover more than 400 and less than
/// 787,968 pixels.
/// </summary>
static int Classify(AutomationElement e,double sa,out Rect rr){
 rr=Rect.Empty;
 try{
 var wk=TreeWalker.RawViewWalker;
 AutomationElement interactive=null,text=null,container=null;
 for(int d=0;e!=null&&d<5;d++){
  var r=e.Current.BoundingRectangle;var t=e.Current.ControlType;var a=r.IsEmpty?0:r.Width*r.Height;
  if(IsInteractive(t)&&a>400&&a<sa*.38&&interactive==null) interactive=e;
  if(IsTextual(t)&&a>250&&a<sa*.42&&text==null) text=e;
  if((t==ControlType.Group||t==ControlType.Pane||t==ControlType.Custom)&&a>2500&&a<sa*.22&&container==null) container=e;
  e=wk.GetParent(e);
 }
 // Interactive wins over text, then container; returns 2 for interactive or container, 3 for text,
 // 0 when nothing fits or anything throws.
 var best=interactive??text??container;if(best==null)return 0;
 rr=best.Current.BoundingRectangle;if(rr.IsEmpty)return 0;return IsInteractive(best.Current.ControlType)?2:IsTextual(best.Current.ControlType)?3:2;
 }catch{return 0;}
}
/// <summary>
/// Returns flat x,y,width,height quadruples from the nearest of up to 10 focused ancestors with a
/// TextPattern selection.
/// </summary>
static double[] SelectionRects(){
 try{
 var focused=AutomationElement.FocusedElement;if(focused==null)return new double[0];
 var wk=TreeWalker.RawViewWalker;
 for(int d=0;focused!=null&&d<10;d++){
  try{
   object o;
   if(focused.TryGetCurrentPattern(TextPattern.Pattern,out o)){
    var tp=(TextPattern)o;var boxes=new List<double>();
    foreach(var rg in tp.GetSelection()){
     // Once 64 values (16 boxes) are stored, every further range breaks at once.
     foreach(var rr in rg.GetBoundingRectangles()){if(rr.IsEmpty||double.IsNaN(rr.X)||double.IsNaN(rr.Y)||rr.Width<2||rr.Height<2)continue;if(boxes.Count>=64)break;boxes.Add(rr.X);boxes.Add(rr.Y);boxes.Add(rr.Width);boxes.Add(rr.Height);}
    }
    if(boxes.Count>0)return boxes.ToArray();
   }
  }catch{}
  focused=wk.GetParent(focused);
 }
 return new double[0];
 }catch{return new double[0];}
}
static void Publish(MemoryMappedViewAccessor v,ref int s,int ok,int k,Rect r,int wOk,Rect wr){
 // Element block: ok at 12, kind at 16, edges as floats at 24 to 36, and a float 1 or 0 at 40.
 v.Write(12,ok);v.Write(16,k);v.Write(24,(float)r.Left);v.Write(28,(float)r.Top);v.Write(32,(float)r.Right);v.Write(36,(float)r.Bottom);v.Write(40,ok!=0?1f:0f);
 v.Write(64,wOk);v.Write(72,(float)wr.Left);v.Write(76,(float)wr.Top);v.Write(80,(float)wr.Right);v.Write(84,(float)wr.Bottom);v.Write(88,wOk!=0?1f:0f);
 // Width and height become right and bottom; 16 slots of 16 bytes from 96 end exactly at 352.
 var seg=SelectionRects();int n=Math.Min(16,seg.Length/4);v.Write(92,n);for(int i=0;i<n;i++){int o=96+i*16;v.Write(o,(float)seg[i*4]);v.Write(o+4,(float)seg[i*4+1]);v.Write(o+8,(float)(seg[i*4]+seg[i*4+2]));v.Write(o+12,(float)(seg[i*4+1]+seg[i*4+3]));}
 // The barrier orders the field writes before the new sequence value at offset 8.
 Thread.MemoryBarrier();v.Write(8,++s);
}
static void Main(string[] a){
 // -4 is the per-monitor-aware v2 DPI context, so cursor and window coordinates are physical
 // pixels.
 SetProcessDpiAwarenessContext(new IntPtr(-4));
 int target=a.Length>0?int.Parse(a[0]):0;
 Process p;
 try{p=Process.GetProcessById(target);}catch{return;}
 using(var mm=MemoryMappedFile.CreateOrOpen(MapName,352,MemoryMappedFileAccess.ReadWrite))
 using(var v=mm.CreateViewAccessor(0,352,MemoryMappedFileAccess.ReadWrite)){
  // Writes the header at offsets 0 and 4; sa is the primary screen's area, with each side clamped
  // to at least 1.
  v.Write(0,0x56445334);v.Write(4,4);int seq=0;double sa=(double)Math.Max(1,GetSystemMetrics(0))*Math.Max(1,GetSystemMetrics(1));
  while(true){
   try{if(p.HasExited)break;}catch{break;}
   // A zero at offset 56, which this code only reads, pauses probing.
   if(v.ReadInt32(56)==0){Thread.Sleep(180);continue;}
   CursorPoint pt;if(!GetCursorPos(out pt)){Thread.Sleep(70);continue;}
   var w=WindowAt(pt.X,pt.Y,target);if(w==IntPtr.Zero){Publish(v,ref seq,0,0,Rect.Empty,0,Rect.Empty);Thread.Sleep(70);continue;}
   try{
    ScreenRect wr;if(!GetWindowRect(w,out wr)){Publish(v,ref seq,0,0,Rect.Empty,0,Rect.Empty);Thread.Sleep(70);continue;}
    var whole=new Rect(wr.Left,wr.Top,Math.Max(1,wr.Right-wr.Left),Math.Max(1,wr.Bottom-wr.Top));
    var shell=ShellSurface(w);int wOk=shell?0:1;Rect rr=Rect.Empty;int k=0;
    if(!shell){
     try{
     var seed=DeepestAt(AutomationElement.FromHandle(w),new Point(pt.X,pt.Y));
     k=Classify(seed,sa,out rr);
     }catch{}
    }
    Publish(v,ref seq,k==0?0:1,k,rr,wOk,whole);
   }catch{Publish(v,ref seq,0,0,Rect.Empty,0,Rect.Empty);}
   Thread.Sleep(70);
  }
  // Clears the published state once the target has exited.
  Publish(v,ref seq,0,0,Rect.Empty,0,Rect.Empty);
 }
}}
