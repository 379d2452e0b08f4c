/*
 * A complex entity that keeps child entities in order and invokes a procedure on each child.
 */
using System.Collections;

namespace MIBEZO
{
public class DXFGroup : DXFEntity
{
 public ArrayList Entities = new ArrayList();
	public DXFGroup() { Complex = true; }
 public override bool AddEntity(DXFEntity E)
 	{
 	Entities.Add(E);
  return (E!= null);
  }

 public void Iterate(CADEntityProc Proc, CADIterate Params)
 	{
 	foreach(DXFEntity E in Entities)
 		{
 		E.Invoke(Proc, Params);
 		}
  }
}
}
