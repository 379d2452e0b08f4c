/*
 * Merges coplanar polygon faces that share an edge, and tidies the resulting rings. MergeAdj tries
 * each pair of faces whose plane entries agree under SamePlane and joins them with TryMerge.
 * TryMerge stitches the two rings along an edge that they share in opposite directions. It then
 * removes duplicate points, strips collinear vertices with DropCol, and accepts the join only if
 * the two areas add up. The plane list runs parallel to the face list and is kept in step on each
 * removal. InPoly, SegIn and OnSeg are tolerant point and segment containment tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIBEZO.Classes
{
    public static partial class RoofFootprintSolver
    {
        public struct Face { public List<Vec3> Points; }
	        private static partial class LavHip
	        {
	            /// <summary>
	            /// Holds a 2D point X, Y with a third value T; the merge and containment code here
	            /// reads only X and Y.
	            /// </summary>
	            public struct V { public double X, Y, T; public V(double x,double y,double t){X=x;Y=y;T=t;} }
	            private struct Seg { public double Ax,Ay,At,Bx,By,Bt; public int Fa,Fb; public Seg(double ax,double ay,double at,double bx,double by,double bt,int fa,int fb){Ax=ax;Ay=ay;At=at;Bx=bx;By=by;Bt=bt;Fa=fa;Fb=fb;} }
	            /// <summary>
	            /// SamePlane reads only Nx, Ny and C: two entries count as one plane when their
	            /// normals are near-parallel and their C values agree within 1e-6.
	            /// </summary>
	            private sealed class Ed { public double Nx,Ny,C,Ax,Ay,Bx,By,Sp; }
	            private sealed class Kv { public int L,R; public double X0,Y0,T0; public bool Free; public double Vx,Vy; public Kv Prev,Next; public bool Reflex; public bool Alive=true; }
	            /// <summary>
	            /// Removes, in place, any vertex that is collinear with its neighbours and lies
	            /// between them, rescanning from the start after each removal. It stops at three
	            /// vertices or after 48 passes, and returns the same list it was given.
	            /// </summary>
	            private static List<V> DropCol(List<V> ring)
	            {
	                bool ch=true; int g=0;
	                while(ch && ring.Count>3 && g++<48){
	                    ch=false;
	                    for(int i=0;i<ring.Count;i++){
	                        V a=ring[(i-1+ring.Count)%ring.Count],b=ring[i],c=ring[(i+1)%ring.Count];
	                        double cr=(b.X-a.X)*(c.Y-a.Y)-(b.Y-a.Y)*(c.X-a.X);
	                        double l1=Math.Sqrt((b.X-a.X)*(b.X-a.X)+(b.Y-a.Y)*(b.Y-a.Y)), l2=Math.Sqrt((c.X-b.X)*(c.X-b.X)+(c.Y-b.Y)*(c.Y-b.Y));
	                        // The cross-product tolerance scales with both edge lengths, so short
	                        // and long edges are judged by angle rather than by absolute offset.
	                        if(Math.Abs(cr)>1e-8*(l1*l2+1e-9)) continue;
	                        // A negative dot product means the ring doubles back at b, so b is
	                        // kept.
	                        if(((b.X-a.X)*(c.X-b.X)+(b.Y-a.Y)*(c.Y-b.Y))<0) continue;
	                        ring.RemoveAt(i); ch=true; break;
	                    }
	                }
	                return ring;
	            }
	            /// <summary>
	            /// faces and plane are parallel lists, where plane[i] indexes e, and both are
	            /// changed in place. Each merge restarts the scan, for up to 64 passes, so three
	            /// coplanar faces in a chain collapse into one over two merges.
	            /// </summary>
	            private static List<List<V>> MergeAdj(List<List<V>> faces, Ed[] e, List<int> plane)
	            {
	                bool ch=true; int g=0;
	                while(ch && g++<64){
	                    ch=false;
	                    for(int i=0;i<faces.Count && !ch;i++)
	                        for(int j=i+1;j<faces.Count;j++){
	                            if(!SamePlane(e[plane[i]],e[plane[j]])) continue;
	                            List<V> m; if(!TryMerge(faces[i],faces[j],out m)) continue;
	                            // Removing j from both lists keeps plane aligned with faces.
	                            faces[i]=m; faces.RemoveAt(j); plane.RemoveAt(j); ch=true; break;
	                        }
	                }
	                return faces;
	            }
	            private static bool SamePlane(Ed a, Ed b){ if(a.Nx*b.Nx+a.Ny*b.Ny<0.999999) return false; return Math.Abs(a.C-b.C)<1e-6; }
	            /// <summary>
	            /// Looks for an edge a[i]→a[i2] that b has in reverse as b[j]→b[j2], within 1e-4,
	            /// which is how two faces with the same winding meet along a shared side.
	            /// </summary>
	            private static bool TryMerge(List<V> a, List<V> b, out List<V> merged)
	            {
	                merged=null;
	                for(int i=0;i<a.Count;i++){
	                    int i2=(i+1)%a.Count;
	                    for(int j=0;j<b.Count;j++){
	                        int j2=(j+1)%b.Count;
	                        if(!NearV(a[i],b[j2],1e-4)||!NearV(a[i2],b[j],1e-4)) continue;
	                        var m=new List<V>();
	                        // The ring takes a[i], then b's vertices after j2 up to b[j], then a's
	                        // vertices after i2 back to i, dropping the shared edge. For example,
	                        // a=(0,0),(1,0),(1,1),(0,1) and b=(1,0),(2,0),(2,1),(1,1) match at
	                        // i=1, j=3. That gives (1,0),(2,0),(2,1),(1,1),(0,1),(0,0), which
	                        // DropCol reduces to a rectangle.
	                        m.Add(a[i]);
	                        int q=(j2+1)%b.Count;
	                        while(q!=j){ m.Add(b[q]); q=(q+1)%b.Count; }
	                        m.Add(b[j]);
	                        int w=(i2+1)%a.Count;
	                        while(w!=i){ m.Add(a[w]); w=(w+1)%a.Count; }
	                        m=Unique(m);
	                        m=DropCol(m);
	                        if(m.Count<3) continue;
	                        double aa=Math.Abs(AreaV(a)),bb=Math.Abs(AreaV(b)),mm=Math.Abs(AreaV(m));
	                        // Rejects the join unless the merged area is within 4%, plus 1e-4, of
	                        // the two areas summed; two unit squares must give between about 1.92
	                        // and 2.08.
	                        if(Math.Abs(mm-aa-bb) > 0.04*(aa+bb+1e-9)+1e-4) continue;
	                        merged=m; return true;
	                    }
	                }
	                return false;
	            }
	            private static bool NearV(V a, V b, double tol){ double dx=a.X-b.X, dy=a.Y-b.Y; return dx*dx+dy*dy<=tol*tol; }
	            private static double Area(double[] x,double[] y,int n){ double s=0; for(int i=0;i<n;i++){ int j=(i+1)%n; s+=x[i]*y[j]-x[j]*y[i]; } return 0.5*s; }
	            private static double AreaV(List<V> p){ double s=0; for(int i=0;i<p.Count;i++){ int j=(i+1)%p.Count; s+=p[i].X*p[j].Y-p[j].X*p[i].Y; } return 0.5*s; }
	            /// <summary>
	            /// Points within 1e-6 of any edge count as inside; otherwise even-odd ray casting
	            /// decides, with 1e-30 added to the denominator.
	            /// </summary>
	            private static bool InPoly(double x,double y,double[] px,double[] py,int n){
	                for(int i=0;i<n;i++){ int j=(i+1)%n; if(OnSeg(x,y,px[i],py[i],px[j],py[j],1e-6)) return true; }
	                bool ins=false;
	                for(int i=0,j=n-1;i<n;j=i++){ if((py[i]>y)!=(py[j]>y) && (x<(px[j]-px[i])*(y-py[i])/(py[j]-py[i]+1e-30)+px[i])) ins=!ins; }
	                return ins;
	            }
	            private static bool SegIn(double x0,double y0,double x1,double y1,double[] px,double[] py,int n){
	                // Tests only four interior samples, at t = 0.2, 0.4, 0.6 and 0.8, so the
	                // endpoints and the stretches between samples go unchecked.
	                for(int s=1;s<=4;s++){ double t=s/5.0; if(!InPoly(x0+t*(x1-x0),y0+t*(y1-y0),px,py,n)) return false; }
	                return true;
	            }
	            /// <summary>
	            /// A zero-length segment falls back to a point-distance test. Otherwise the point
	            /// must lie within tol plus tol divided by the segment length of the line, and its
	            /// projection may run a quarter of the length past either end.
	            /// </summary>
	            private static bool OnSeg(double x,double y,double ax,double ay,double bx,double by,double tol){
	                double dx=bx-ax, dy=by-ay, L2=dx*dx+dy*dy;
	                if(L2<1e-20){ double d=(x-ax)*(x-ax)+(y-ay)*(y-ay); return d<=tol*tol; }
	                double cr=(x-ax)*dy-(y-ay)*dx;
	                if(Math.Abs(cr)>tol*Math.Sqrt(L2)+tol) return false;
	                double t=((x-ax)*dx+(y-ay)*dy)/L2;
	                return t>=-0.25 && t<=1.25;
	            }
	        }
    }
}
