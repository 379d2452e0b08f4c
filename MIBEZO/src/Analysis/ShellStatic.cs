/*
 * Builds and solves a linear static model of quad shells with six DOFs per node, where global DOF
 * index is node*6 + dof. The caller adds nodes and quads (directly or through AddWallGrid),
 * restrains DOFs, adds nodal loads, calls Solve, then reads displacements or internal force sums.
 * Solve assembles a dense global matrix, keeps only free DOFs and solves by Gauss-Jordan
 * elimination.
 */
using System;
using System.Collections.Generic;

// Linear static solve of a flat quad shell mesh with six DOFs per node (u,v,w,rx,ry,rz).
// Element stiffness comes from ShellLocalStiffness.FillQuad24 (24x24).
namespace MIBEZO.Analysis
{
    public sealed class ShellSectionProps {
        public double E, Nu, Thickness;
        public bool IncludePlate, KirchhoffThin = true;
        public double F11 = 1;
    }
    public sealed class ShellStaticModel
    {
        /// <summary>
        /// _fix holds 1 for a restrained DOF; _p is the load vector and _u the displacements, null
        /// until Solve.
        /// </summary>
        readonly List<double[]> _xyz = new List<double[]>();
        readonly List<int[]> _fix = new List<int[]>();
        sealed class Quad { public int[] N = new int[4]; public double[,] Kl = new double[24, 24]; }
        readonly List<Quad> _quads = new List<Quad>();
        double[] _p, _u;

        /// <summary>
        /// New nodes start with every DOF free; the returned id is the node's list index.
        /// </summary>
        public int AddNode(double x, double y, double z) { _xyz.Add(new double[]{x,y,z}); _fix.Add(new int[6]); return _xyz.Count-1; }
        public void Fix(int node,bool ux,bool uy,bool uz,bool rx,bool ry,bool rz){int[]f=_fix[node];f[0]=ux?1:0;f[1]=uy?1:0;f[2]=uz?1:0;f[3]=rx?1:0;f[4]=ry?1:0;f[5]=rz?1:0;}
        public void PinDof(int node,int dof){_fix[node][dof]=1;}
        public int NodeCount { get { return _xyz.Count; } }
        public int QuadCount { get { return _quads.Count; } }

        /// <summary>Adds an nx by ny grid of rectangular shells in the XY plane and returns the node ids.</summary>
        public int[,] AddWallGrid(double x0,double y0,double width,double height,int nx,int ny,ShellSectionProps sec){
            // Counts below 1 become 1; every node is placed at z = 0.
            if(nx<1)nx=1;if(ny<1)ny=1;
            int[,] id=new int[nx+1,ny+1];
            for(int j=0;j<=ny;j++)for(int i=0;i<=nx;i++)id[i,j]=AddNode(x0+width*i/nx,y0+height*j/ny,0);
            // Corners go in as (i+1,j+1), (i+1,j), (i,j), (i,j+1), so n1 and n3 are diagonal and
            // n1, n2 share an x.
            for(int j=0;j<ny;j++)for(int i=0;i<nx;i++)AddRectangleXy(id[i+1,j+1],id[i+1,j],id[i,j],id[i,j+1],sec);
            return id;
        }

        public int AddRectangleXy(int n1,int n2,int n3,int n4,ShellSectionProps sec){
            // Half-sizes come from the n1-n3 x gap and the n1-n2 y gap: width 4 with nx 2 gives a
            // = 1.
            double a=0.5*Math.Abs(_xyz[n1][0]-_xyz[n3][0]);
            double b=0.5*Math.Abs(_xyz[n1][1]-_xyz[n2][1]);
            var kl=new Quad();kl.N=new[]{n1,n2,n3,n4};
            ShellLocalStiffness.FillQuad24(kl.Kl,a,b,sec.E,sec.Nu,sec.Thickness,sec.IncludePlate,sec.KirchhoffThin,
                -1,-1,-1,1,1,1,1,1,1,1,1,1,1,1,1);
            _quads.Add(kl);return _quads.Count-1;
        }
        /// <summary>
        /// Loads add to any earlier load on the same DOF; EnsureP grows the vector for nodes added
        /// since.
        /// </summary>
        public void AddNodalForce(int node,int dof,double value){EnsureP();_p[node*6+dof]+=value;}

        public void Solve(){
            int n=_xyz.Count,N=n*6;
            EnsureP();
            var K=new double[N,N];
            // The full N×N matrix is dense, so 100 nodes need 600×600 entries before restraint.
            foreach(var q in _quads){int[] m=Map(q);for(int i=0;i<24;i++)for(int j=0;j<24;j++)K[m[i],m[j]]+=q.Kl[i,j];}
            var free=new List<int>();
            // Restrained DOFs are removed and their displacements stay zero.
            for(int i=0;i<n;i++)for(int d=0;d<6;d++)if(_fix[i][d]==0)free.Add(i*6+d);
            int f=free.Count;
            var A=new double[f,f];var b=new double[f];
            for(int i=0;i<f;i++){b[i]=_p[free[i]];for(int j=0;j<f;j++)A[i,j]=K[free[i],free[j]];}
            // Throws when the reduced matrix is singular, for example when restraints do not stop
            // rigid-body motion.
            double[] sol=SolveDense(A,b);
            _u=new double[N];
            for(int i=0;i<f;i++)_u[free[i]]=sol[i];
        }
        public double U(int node,int dof){return _u[node*6+dof];}
        public double SumInternalForce(int node,int dof){
            if(_u==null)return double.NaN;
            int row=node*6+dof;double sum=0;
            // Adds each element row that maps to this DOF times the displacements; at a free DOF
            // this matches the applied load, at a restrained one it gives the reaction.
            foreach(var q in _quads){int[] m=Map(q);for(int i=0;i<24;i++){if(m[i]!=row)continue;for(int j=0;j<24;j++)sum+=q.Kl[i,j]*_u[m[j]];}}
            return sum;
        }
        public double[,] ElementK(int elem){return _quads[elem].Kl;}
        int[] Map(Quad q){int[] m=new int[24];for(int i=0;i<4;i++)for(int d=0;d<6;d++)m[6*i+d]=q.N[i]*6+d;return m;}

        /// <summary>
        /// Existing loads are copied into the resized vector.
        /// </summary>
        void EnsureP(){int N=_xyz.Count*6;if(_p==null||_p.Length!=N){var np=new double[N];if(_p!=null)Array.Copy(_p,np,Math.Min(_p.Length,N));_p=np;}}
        static double[] SolveDense(double[,] a,double[] b){
            int n=b.Length;var m=new double[n,n+1];
            for(int i=0;i<n;i++){for(int j=0;j<n;j++)m[i,j]=a[i,j];m[i,n]=b[i];}
            // Each pivot row is scaled to 1 and eliminated from all other rows, so the last column
            // ends as the solution.
            for(int k=0;k<n;k++){
                int piv=k;double best=Math.Abs(m[k,k]);
                for(int r=k+1;r<n;r++){double v=Math.Abs(m[r,k]);if(v>best){best=v;piv=r;}}
                // The largest available pivot below 1e-30 is treated as singular.
                if(best<1e-30)throw new InvalidOperationException("Singular shell stiffness.");
                if(piv!=k)for(int c=k;c<=n;c++){double t=m[k,c];m[k,c]=m[piv,c];m[piv,c]=t;}
                double d=m[k,k];
                for(int c=k;c<=n;c++)m[k,c]/=d;
                for(int r=0;r<n;r++){if(r==k)continue;double f=m[r,k];if(f==0)continue;for(int c=k;c<=n;c++)m[r,c]-=f*m[k,c];}
            }
            var x=new double[n];for(int i=0;i<n;i++)x[i]=m[i,n];return x;
        }
    }
}
