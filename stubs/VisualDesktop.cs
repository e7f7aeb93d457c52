// Stand-in for the VisualDesktop host: runs the probe on a thread of its own and prints each new frame it publishes.
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Reflection;
using System.Threading;
class VisualDesktop {
static void Main(string[] a){
 var m=Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"CursorWindowProbe.exe")).EntryPoint;
 using(var mm=MemoryMappedFile.CreateOrOpen(@"Local\VisualDesktopSemantic_v4",352))
 using(var v=mm.CreateViewAccessor(0,352)){
  v.Write(56,a.Length>1?int.Parse(a[1]):1);
  var t=new Thread(()=>m.Invoke(null,new object[]{new[]{a[0]}}));t.Start();
  Func<int,int,string> r=(o,ok)=>ok==0?"":" "+string.Join(" ",new[]{0,4,8,12}.Select(i=>v.ReadSingle(o+i)));
  int seq=0;string last=null;
  for(var live=true;live;Thread.Sleep(10)){
   live=t.IsAlive;int q=v.ReadInt32(8);if(q==seq)continue;seq=q;
   int ok=v.ReadInt32(12),w=v.ReadInt32(64),n=v.ReadInt32(92);
   var s=$"ok {ok} kind {v.ReadInt32(16)}{r(24,ok)} win {w}{r(72,w)} sel {n}"+string.Concat(Enumerable.Range(0,n).Select(i=>r(96+i*16,1)));
   if(s!=last)Console.WriteLine(last=s);
  }
 }
}}
