/*
 * Stores a table's upper-cased name from code 2 and registers LAYER tables as the converter's
 * layers.
 */
using System;

namespace MIBEZO
{
public class DXFTable : DXFGroup
{
public string Name;
public override void ReadProperty()
  {
   if (Converter.FCode == 2) 
     {
      Name = Converter.FValue;
      Name = Name.ToUpper();
      if (Name == "LAYER") Converter.layers = this;
     }
  }
}
}
