/*
 * Turns flag enums, arrays, dictionaries, sets, queues, lists and linked lists of game types into
 * text. Each collection printer except ToItemStacksStr first writes the element count in square
 * brackets and then each entry, separated by a comma or a newline. Names with Inline mostly use ",
 * " and names with List mostly "\n", though some overloads differ. Where the separator test is
 * sb.Length > 0, the test is already true once the header is written, so a separator also comes
 * before the first entry. Most printers take their builder from ReusableData.GetStringBuffer,
 * while PrintFlags and ToItemStacksStr allocate a new StringBuilder, and CreateUIdList returns
 * uids rather than text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public static class ArrayExtensions
{
	
	
	/// <summary>
	/// Tests every value returned by EnumUtil.GetValues against the mask and joins the names of
	/// those whose bits are all present, comma-separated and with no count header. A member
	/// spanning several bits is listed only when all of them are set. Example: with members A=1,
	/// B=2, AB=3 and input 3, all three names appear, in the order the values are returned.
	/// </summary>
	public static string PrintFlags(this FloorTileLayerRender.RefreshTypes refreshTypes)
	{
		var str = new StringBuilder();
		foreach(FloorTileLayerRender.RefreshTypes enumerationValue in EnumUtil.GetValues<FloorTileLayerRender.RefreshTypes>())
		{
			if((refreshTypes & enumerationValue) == enumerationValue)
			{
				if(str.Length > 0)
					str.Append(",");
				str.Append(enumerationValue.ToString());
			}
		}
		return str.ToString();
	}
	
	/// <summary>
	/// Same bit test and comma join as the first PrintFlags overload. An input of 0 yields an empty
	/// string unless the enum defines a member with value 0, which passes for every input because x
	/// &amp; 0 == 0.
	/// </summary>
	public static string PrintFlags(this EntityDirtyType refreshTypes)
	{
		var str = new StringBuilder();
		foreach(EntityDirtyType enumerationValue in EnumUtil.GetValues<EntityDirtyType>())
		{
			if((refreshTypes & enumerationValue) == enumerationValue)
			{
				if(str.Length > 0)
					str.Append(",");
				str.Append(enumerationValue.ToString());
			}
		}
		return str.ToString();
	}
	
	public static string PrintFlags(this InWorldEntityOverlayHolderUI.RefreshTypes refreshTypes)
	{
		var str = new StringBuilder();
		foreach(InWorldEntityOverlayHolderUI.RefreshTypes enumerationValue in EnumUtil.GetValues<InWorldEntityOverlayHolderUI.RefreshTypes>())
		{
			if((refreshTypes & enumerationValue) == enumerationValue)
			{
				if(str.Length > 0)
					str.Append(",");
				str.Append(enumerationValue.ToString());
			}
		}
		return str.ToString();
	}
	
	public static string PrintFlags(this FloorTileLayer.Type layerTypes)
	{
		var str = new StringBuilder();
		foreach(FloorTileLayer.Type enumerationValue in EnumUtil.GetValues<FloorTileLayer.Type>())
		{
			if((layerTypes & enumerationValue) == enumerationValue)
			{
				if(str.Length > 0)
					str.Append(",");
				str.Append(enumerationValue.ToString());
			}
		}
		return str.ToString();
	}
	
	/// <summary>
	/// EItemState comes from the Steamworks binding; the loop reads it as a bit mask in the same
	/// way as the game's own enums.
	/// </summary>
	public static string PrintFlags(this Steamworks.EItemState stateFlags)
	{
		var str = new StringBuilder();
		foreach(Steamworks.EItemState enumerationValue in EnumUtil.GetValues<Steamworks.EItemState>())
		{
			if((stateFlags & enumerationValue) == enumerationValue)
			{
				if(str.Length > 0)
					str.Append(",");
				str.Append(enumerationValue.ToString());
			}
		}
		return str.ToString();
	}
	
	public static string PrintFlags(this Steamworks.EPersonaChange stateFlags)
	{
		var str = new StringBuilder();
		foreach(Steamworks.EPersonaChange enumerationValue in EnumUtil.GetValues<Steamworks.EPersonaChange>())
		{
			if((stateFlags & enumerationValue) == enumerationValue)
			{
				if(str.Length > 0)
					str.Append(",");
				str.Append(enumerationValue.ToString());
			}
		}
		return str.ToString();
	}

    /// <summary>
    /// A null array returns "[null]". Otherwise every number follows a comma, the first included,
    /// so {4,7} appends "[2],4,7".
    /// </summary>
    public static string PrintInlineList(this int[] list)
	{
		if(list == null)
			return "[null]";
		var str = ReusableData.GetStringBuffer();
		str.AppendFormat("[{0}]", list.Length);
		foreach(var data in list)
		{
			if(str.Length > 0)
				str.Append(",");
			str.Append(data.ToString());
		}
		return str.ToString();
	}
	
	/// <summary>
	/// Each vector is written in brackets with three decimals, so one element (1, 0.5) appends
	/// "[1],[1.000,0.500]". F3 follows the current culture, so the decimal mark may be a comma.
	/// </summary>
	public static string PrintInlineList(this UnityEngine.Vector2[] list)
	{
		if(list == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Length);
		foreach(UnityEngine.Vector2 element in list)
		{
			if(sb.Length > 0)
				sb.Append(",");
			sb.AppendFormat("[{0:F3},{1:F3}]", element.x, element.y);
		}
		return sb.ToString();
	}

	/// <summary>
	/// Same per-vector format as the inline overload, but each vector starts on a new line after
	/// the count header.
	/// </summary>
	public static string PrintList(this UnityEngine.Vector2[] list)
	{
		if(list == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Length);
		foreach(UnityEngine.Vector2 element in list)
		{
			if(sb.Length > 0)
				sb.Append("\n");
			sb.AppendFormat("[{0:F3},{1:F3}]", element.x, element.y);
		}
		return sb.ToString();
	}

	/// <summary>
	/// String concatenation turns a null layer into an empty value part, giving "{key:}"; otherwise
	/// the layer's ToString is used.
	/// </summary>
	public static string PrintList(this Dictionary<FloorIntVector2, FloorTileLayer> list)
	{
		if(list == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		foreach(var element in list)
		{
			if(sb.Length > 0)
				sb.Append("\n");
			sb.Append("{" + element.Key.ToString() + ":" + element.Value + "}");
		}
		return sb.ToString();
	}
    
    /// <summary>
    /// Entries appear in the dictionary's enumeration order, which is not sorted by key, one per
    /// line.
    /// </summary>
    public static string PrintList(this Dictionary<Player, FloorTile.FogOfWar> dict)
    {
	    if(dict == null)
		    return "[null]";
	    var sb = ReusableData.GetStringBuffer();
	    sb.AppendFormat("[{0}]", dict.Count);
	    // using var disposes the enumerator when the method returns; changing the dictionary while
	    // it is being enumerated throws InvalidOperationException.
	    using var enumerator = dict.GetEnumerator();
	    while (enumerator.MoveNext()) 
	    {
		    var element = enumerator.Current;
		    if(sb.Length > 0)
			    sb.Append("\n");
		    sb.Append("{" + element.Key?.ToString() + ":" + element.Value.ToString() + "}");
	    }
	    return sb.ToString();
    }

    /// <summary>
    /// Entries are joined with ", ". The value goes through concatenation, so a null connection
    /// shows as "{key:}".
    /// </summary>
    public static string PrintInlineList(this Dictionary<int, TransportConnection> list)
    {
	    if(list == null)
		    return "[null]";
	    var sb = ReusableData.GetStringBuffer();
	    sb.AppendFormat("[{0}]", list.Count);
	    using var enumerator = list.GetEnumerator();
	    while (enumerator.MoveNext()) 
	    {
		    var element = enumerator.Current;
		    if(sb.Length > 0)
			    sb.Append(", ");
		    sb.Append("{" + element.Key.ToString() + ":" + element.Value + "}");
	    }
	    return sb.ToString();
    }
    public static string PrintInlineList(this Dictionary<int, Item> list)
    {
	    if(list == null)
		    return "[null]";
	    var sb = ReusableData.GetStringBuffer();
	    sb.AppendFormat("[{0}]", list.Count);
	    using var enumerator = list.GetEnumerator();
	    while (enumerator.MoveNext()) 
	    {
		    var element = enumerator.Current;
		    if(sb.Length > 0)
			    sb.Append(", ");
		    sb.Append("{" + element.Key.ToString() + ":" + element.Value + "}");
	    }
	    return sb.ToString();
    }
    /// <summary>
    /// Newline-separated form of the int-to-int printer below.
    /// </summary>
    public static string PrintList(this Dictionary<int, int> list)
	{
		if(list == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while (enumerator.MoveNext()) 
		{
			var element = enumerator.Current;
			if(sb.Length > 0)
				sb.Append("\n");
			sb.Append("{" + element.Key.ToString() + ":" + element.Value.ToString() + "}");
		}
		return sb.ToString();
	}
	
	/// <summary>
	/// Example: entries 1→5 and 2→9 give "[2], {1:5}, {2:9}", in enumeration order.
	/// </summary>
	public static string PrintInlineList(this Dictionary<int, int> list)
	{
		if(list == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while (enumerator.MoveNext()) 
		{
			var element = enumerator.Current;
			if(sb.Length > 0)
				sb.Append(", ");
			sb.Append("{" + element.Key.ToString() + ":" + element.Value.ToString() + "}");
		}
		return sb.ToString();
	}

	/// <summary>
	/// Despite the List name, this overload separates entries with ", ". It returns the same text
	/// as PrintInlineList for the same dictionary type.
	/// </summary>
	public static string PrintList(this Dictionary<ItemID, int> list)
	{
		if(list == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element = enumerator.Current;
			if(sb.Length > 0)
				sb.Append(", ");
			sb.Append("{" + element.Key.ToString() + ":" + element.Value.ToString() + "}");
		}
		return sb.ToString();
	}
	
	public static string PrintInlineList(this Dictionary<ItemID, int> list)
	{
		if(list == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element = enumerator.Current;
			if(sb.Length > 0)
				sb.Append(", ");
			sb.Append("{" + element.Key.ToString() + ":" + element.Value.ToString() + "}");
		}
		return sb.ToString();
	}
	
	/// <summary>
	/// float.ToString uses the current culture and default precision, so 0.5 may print as "0,5" in
	/// some locales.
	/// </summary>
	public static string PrintInlineList(this Dictionary<ItemID, float> list)
	{
		if(list == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element = enumerator.Current;
			if(sb.Length > 0)
				sb.Append(", ");
			sb.Append("{" + element.Key.ToString() + ":" + element.Value.ToString() + "}");
		}
		return sb.ToString();
	}
	
	/// <summary>
	/// Each entry is preceded by ", " and followed by a line break from AppendLine. Two entries
	/// therefore give "[2], {a:1}", a line break, ", {b:2}" and a final line break.
	/// </summary>
	public static string PrintList(this Dictionary<BuildingID, int> list)
	{
		if(list == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element = enumerator.Current;
			if(sb.Length > 0)
				sb.Append(", ");
			sb.Append("{" + element.Key.ToString() + ":" + element.Value.ToString() + "}");
			sb.AppendLine();
		}
		return sb.ToString();
	}
	
	public static string PrintInlineList(this Dictionary<Item.Category, float> list)
	{
		if(list == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element = enumerator.Current;
			if(sb.Length > 0)
				sb.Append(", ");
			sb.Append("{" + element.Key.ToString() + ":" + element.Value.ToString() + "}");
		}
		return sb.ToString();
	}



	/// <summary>
	/// Each value list is printed by the generic PrintInlineList&lt;T&gt;(List&lt;T&gt;), the only
	/// overload that accepts a List&lt;int&gt;. A list {3,4} reads "[key:[2], 3, 4]", and a null
	/// list reads "[key:[null]]".
	/// </summary>
	public static string PrintInlineList(this Dictionary<ItemID, List<int>> dict)
	{
		if(dict == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", dict.Count);
		using var enumerator = dict.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element = enumerator.Current;
			if(sb.Length > 0)
				sb.Append(", ");
			sb.AppendFormat("[{0}:{1}]", element.Key, element.Value.PrintInlineList());
		}
		return sb.ToString();
	}
	
	/// <summary>
	/// Only the layer's coord is printed as the key, so two distinct layers on the same coord look
	/// alike in the output.
	/// </summary>
	public static string PrintInlineList(this Dictionary<FloorTileLayer, int> dict)
	{
		if(dict == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", dict.Count);
		using var enumerator = dict.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element= enumerator.Current;
			if(sb.Length > 0)
				sb.Append(", ");
			sb.AppendFormat("[{0}:{1}]", element.Key.coord.ToString(), element.Value);
		}
		return sb.ToString();
	}

	/// <summary>
	/// Prints each layer's coord instead of its ToString. Elements must be non-null, since coord is
	/// read directly.
	/// </summary>
	public static string PrintInlineCoordList(this HashSet<FloorTileLayer> list)
	{
		if(list == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element= enumerator.Current;
			if(sb.Length > 0)
				sb.Append(", ");
			sb.Append(element.coord.ToString());
		}
		return sb.ToString();
	}
	
	/// <summary>
	/// Elements must be non-null, since ToString is called on each. The order follows the HashSet's
	/// enumeration, which is unspecified.
	/// </summary>
	public static string PrintInlineList<T>(this HashSet<T> list)
	{
		if(list == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element= enumerator.Current;
			if(sb.Length > 0)
				sb.Append(", ");
			sb.Append(element.ToString());
		}
		return sb.ToString();
	}
	
	/// <summary>
	/// Newline-separated form of the HashSet printer; elements must likewise be non-null.
	/// </summary>
	public static string PrintList<T>(this HashSet<T> list)
	{
		if(list == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element= enumerator.Current;
			if(sb.Length > 0)
				sb.Append("\n");
			sb.Append(element.ToString());
		}
		return sb.ToString();
	}

	/// <summary>
	/// Enumerating a Queue goes from the head (next to dequeue) to the tail and removes nothing.
	/// Elements must be non-null.
	/// </summary>
	public static string PrintInlineList<T>(this Queue<T> list)
	{
		if(list == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element= enumerator.Current;
			if(sb.Length > 0)
				sb.Append(", ");
			sb.Append(element.ToString());
		}
		return sb.ToString();
	}

	/// <summary>
	/// Writes "[null]" for null elements instead of calling ToString on them.
	/// </summary>
	public static string PrintList<T>(this Queue<T> list)
	{
		if(list == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element= enumerator.Current;
			if(sb.Length > 0)
				sb.Append("\n");
			sb.Append(element != null ? element.ToString() : "[null]");
		}
		return sb.ToString();
	}

	/// <summary>
	/// Constrained to BestHTTP's HTTPFieldData so that each entry can show its Name and Text, one
	/// per line, e.g. "Name:id, Value:42". Null entries print "[null]".
	/// </summary>
	public static string PrintFieldDataList<T>(this List<T> list) where T : BestHTTP.Forms.HTTPFieldData
	{
		if(list == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element= enumerator.Current;
			if(sb.Length > 0)
				sb.Append("\n");
			sb.Append(element != null ? "Name:" + element.Name + ", Value:" + element.Text : "[null]");
		}
		return sb.ToString();
	}

	/// <summary>
	/// Null list and null elements both print as "[null]"; every other element uses its ToString on
	/// its own line.
	/// </summary>
	public static string PrintList<T>(this List<T> list)
	{
		if(list == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element= enumerator.Current;
			if(sb.Length > 0)
				sb.Append("\n");
			sb.Append(element != null ? element.ToString() : "[null]");
		}
		return sb.ToString();
	}
	
	/// <summary>
	/// For a List&lt;TechInfo&gt; the compiler picks this overload over PrintList&lt;T&gt;, because
	/// a non-generic match wins the tie. Each line is the element followed by its typeId in
	/// brackets. Elements must be non-null, since typeId is read directly.
	/// </summary>
	public static string PrintList(this List<TechInfo> list)
	{
		if(list == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element= enumerator.Current;
			if(sb.Length > 0)
				sb.Append("\n");
			sb.AppendFormat("{0}[{1}]", element, element.typeId);
		}
		return sb.ToString();
	}



	/// <summary>
	/// Also serves the nested call from the dictionary-of-lists printer. Elements must be non-null,
	/// since ToString is called on each.
	/// </summary>
	public static string PrintInlineList<T>(this List<T> list)
	{
		if(list == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element= enumerator.Current;
			if(sb.Length > 0)
				sb.Append(", ");
			sb.Append(element.ToString());
		}
		return sb.ToString();
	}
	
	/// <summary>
	/// Joins each entity's uid with ", ". There is no null guard, so both the list and each entity
	/// must be non-null.
	/// </summary>
	public static string PrintInlineUIdList<T>(this List<T> list) where T : Entity
	{
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element= enumerator.Current;
			if(sb.Length > 0)
				sb.Append(", ");
			sb.Append(element.uid.ToString());
		}
		return sb.ToString();
	}
	
	/// <summary>
	/// Chosen over PrintInlineList&lt;T&gt; for a List&lt;FloorIntVector2&gt;, since the
	/// non-generic overload wins. The output is the same ToString join.
	/// </summary>
	public static string PrintInlineList(this List<FloorIntVector2> list)
	{
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element= enumerator.Current;
			if(sb.Length > 0)
				sb.Append(", ");
			sb.Append(element.ToString());
		}
		return sb.ToString();
	}



	/// <summary>
	/// Writes "(x,y:type)" per layer from coord and type, and "(null)" for a missing entry. The
	/// list itself must be non-null.
	/// </summary>
	public static string PrintLayerInfoList(this List<FloorTileLayer> list)
	{
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element= enumerator.Current;
			if(sb.Length > 0)
				sb.Append(", ");
			if(element != null)
				sb.AppendFormat("({0},{1}:{2})", element.coord.x, element.coord.y, element.type.ToString());
			else
				sb.Append("(null)");
		}
		return sb.ToString();
	}
	
	/// <summary>
	/// A List&lt;FloorTileLayer&gt; binds to this non-generic overload, giving "[2], (3,4), (3,5)".
	/// A list of a subclass binds to PrintCoordList&lt;T&gt; instead, because List&lt;T&gt; is
	/// invariant.
	/// </summary>
	public static string PrintCoordList(this List<FloorTileLayer> list)
	{
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element= enumerator.Current;
			if(sb.Length > 0)
				sb.Append(", ");
			if(element != null)
				sb.AppendFormat("({0},{1})", element.coord.x, element.coord.y);
			else
				sb.Append("(null)");
		}
		return sb.ToString();
	}
	
	/// <summary>
	/// Wraps whatever GetRef returns in parentheses; null layers print "(null)".
	/// </summary>
	public static string PrintRefList(this List<FloorTileLayer> list)
	{
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element= enumerator.Current;
			if(sb.Length > 0)
				sb.Append(", ");
			if(element != null)
				sb.AppendFormat("({0})", element.GetRef());
			else
				sb.Append("(null)");
		}
		return sb.ToString();
	}



	/// <summary>
	/// Puts the type in square brackets, e.g. "(3,4[type])". Both the list and its elements must be
	/// non-null.
	/// </summary>
	public static string PrintInlineList(this List<FloorTileLayer> list)
	{
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element= enumerator.Current;
			if(sb.Length > 0)
				sb.Append(", ");
			sb.AppendFormat("({0},{1}[{2}])", element.coord.x, element.coord.y, element.type.ToString());
		}
		return sb.ToString();
	}
	
	/// <summary>
	/// Each raycast hit prints its GameObject's name and the name of its layer, as given by
	/// LayerMask.LayerToName. The list must be non-null.
	/// </summary>
	public static string PrintInlineList(this List<UnityEngine.EventSystems.RaycastResult> list)
	{
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element= enumerator.Current;
			if(sb.Length > 0)
				sb.Append(", ");
			sb.AppendFormat("({0}:{1})", element.gameObject.name, UnityEngine.LayerMask.LayerToName(element.gameObject.layer));
		}
		return sb.ToString();
	}

	/// <summary>
	/// Prints each entity's uid from head to tail. The list and its entities must be non-null.
	/// </summary>
	public static string PrintInlineList(this LinkedList<Entity> list)
	{
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element= enumerator.Current;
			if(sb.Length > 0)
				sb.Append(", ");
			sb.AppendFormat("({0})", element.uid);
		}
		return sb.ToString();
	}
	
	public static string PrintList(this LinkedList<Entity> list)
	{
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}]", list.Count);
		using var enumerator = list.GetEnumerator();
		while(enumerator.MoveNext()) 
		{
			var element= enumerator.Current;
			if(sb.Length > 0)
				sb.Append("\n");
			sb.AppendFormat("({0})", element.uid);
		}
		return sb.ToString();
	}
	
	/// <summary>
	/// Copies the uids in list order into a new List&lt;int&gt;. An empty input gives an empty
	/// list; a null list or a null entity throws NullReferenceException.
	/// </summary>
	public static List<int> CreateUIdList<T>(this List<T> entityList) where T : Entity
	{
		var entityIdList = new List<int>();
		int count = entityList.Count;
		for (int i = 0; i < count; ++i)
		{
			entityIdList.Add(entityList[i].uid);
		}
		return entityIdList;
	}
	
	/// <summary>
	/// Returns "-" for an empty list. Otherwise each stack reads "quantity name", with the name
	/// from ToName, and ", " is written only from the second stack on. Example: quantities 2 and 5
	/// give "2 name, 5 name".
	/// </summary>
	public static string ToItemStacksStr(this List<ItemStack> itemStacks)
	{
		var count = itemStacks.Count;
		if (count == 0)
		{
			return "-";
		}
		
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < count; ++i)
		{
			var element = itemStacks[i];
			if(i > 0) stringBuilder.Append(", ");
			stringBuilder.AppendFormat("{0} {1}", element.quantity, element.itemTypeId.ToName());
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Inline list of the layers' coords, e.g. "[2] (3,4), (3,5)".
	/// </summary>
	public static string PrintCoordList<T>(this List<T> list) where T : FloorTileLayer
	{
		// The separator depends on the index rather than the buffer length, so no comma comes
		// before the first coord, and the header ends with a space. Null layers print "null"
		// without parentheses.
		if(list == null)
			return "[null]";
		var sb = ReusableData.GetStringBuffer();
		sb.AppendFormat("[{0}] ", list.Count);
		for(int i = 0; i < list.Count; i++)
		{
			if(i > 0)
				sb.Append(", ");
			sb.Append(list[i] != null ? list[i].coord.ToString() : "null");
		}
		return sb.ToString();
	}
}
