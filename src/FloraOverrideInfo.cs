/*
 * Holds a list of flora entries and a list of integer flora identifiers marked as disabled, both
 * starting empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;

public class FloraOverrideInfo
{
  public List<FloraInfo> flora = new List<FloraInfo>();
  public List<int> disabledFloraIds = new List<int>();
}
