/*
 * Converts collections of the program's ID and type values (lists, queues and hash sets) to a flat
 * byte buffer and back. Each Encode writes a one-byte type tag, then the element count, then each
 * element through the matching single-value Encode overload. It returns the offset just past what
 * it wrote, so calls can be chained along one buffer. Each Decode reads the same tag first and
 * throws if it differs, then reads the count and rebuilds the collection one element at a time,
 * returning the advanced offset. A few variants put a presence flag after the tag so that a null
 * collection comes back as null, and these must be read by a decoder with the same layout.
 */
using System;
using System.Collections.Generic;

public partial class DataEncoder
{
	/// <summary>
	/// Writes the tag, the count, then each ID in list order, and returns the offset just past the
	/// last element. arr must not be null, because arr.Count is read without a check. The tag write
	/// indexes the buffer directly and throws IndexOutOfRangeException if offset is past its end.
	/// An empty list writes only the tag and a zero count.
	/// </summary>
	public static int Encode(List<PortExpeditionId> arr, byte[] buffer, int offset)
	{
		// The tag goes first so that the decoder can reject a position holding some other kind of
		// value before it reads any count.
		buffer[offset++] = LIST_PORTEXPEDITIONTYPE_VALUE;
		// The count must come before the elements, because the decoder has no other way to know
		// how many element reads to make.
		offset = Encode(arr.Count, buffer, offset);
		foreach (PortExpeditionId item in arr)
		{
			// Each call returns the next free offset, and reassigning offset here chains the
			// elements one after another with no gaps.
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	/// <summary>
	/// Reverses the list Encode above: it checks the tag, reads the count, then decodes that many
	/// IDs in order, so the list comes back in the order it was written. The tag is consumed even
	/// when it does not match, but the exception stops the read, so the advanced offset never
	/// reaches the caller.
	/// </summary>
	public static int Decode(out List<PortExpeditionId> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != LIST_PORTEXPEDITIONTYPE_VALUE)
		{
			// The message reports the tag position as offset - 1 because offset has already moved
			// past it. For example, a call at offset 40 that finds the wrong byte reports position
			// 40 and the byte it found there.
			throw new Exception("Expected LIST_PORTEXPEDITIONTYPE_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		// A zero or negative count leaves the loop unrun and gives an empty list rather than an
		// error.
		int count;
		offset = Decode(out count, buffer, offset);
		// A new list is created on every successful decode, so the out parameter is never null
		// once the tag check has passed.
		arr = new List<PortExpeditionId>();
		for (int i = 0; i < count; i++)
		{
			// Each element decoder advances offset, and the loop depends on that chaining.
			// Skipping or reordering a read would misalign every later read in the buffer.
			offset = Decode(out PortExpeditionId value, buffer, offset);
			arr.Add(value);
		}
		return offset;
	}

	/// <summary>
	/// Same tag, count and elements layout as the PortExpeditionId list, under its own tag, so a
	/// BuildingID list can only be read back by the matching decoder.
	/// </summary>
	public static int Encode(List<BuildingID> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = LIST_BUILDINGID_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (BuildingID item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out List<BuildingID> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != LIST_BUILDINGID_VALUE)
		{
			throw new Exception("Expected LIST_BUILDINGID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		arr = new List<BuildingID>();
		for (int i = 0; i < count; i++)
		{
			// Elements are appended in buffer order, so index i of the decoded list is the i-th
			// element written.
			offset = Decode(out BuildingID value, buffer, offset);
			arr.Add(value);
		}
		return offset;
	}

	/// <summary>
	/// Same layout again. The decoder below checks for this same tag constant, so the two must stay
	/// paired.
	/// </summary>
	public static int Encode(List<TutorialActionType> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = LIST_TUTORIALACTIONTYPE_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (TutorialActionType item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out List<TutorialActionType> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != LIST_TUTORIALACTIONTYPE_VALUE)
		{
			throw new Exception("Expected LIST_TUTORIALPROMPTTYPE_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		arr = new List<TutorialActionType>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out TutorialActionType value, buffer, offset);
			arr.Add(value);
		}
		return offset;
	}

	/// <summary>
	/// The nested SourceType values are written one by one through their own single-value overload,
	/// under a list tag of their own.
	/// </summary>
	public static int Encode(List<ItemDemandBase.SourceType> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = LIST_ITEMDEMANDBASESOURCETYPE_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (ItemDemandBase.SourceType item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out List<ItemDemandBase.SourceType> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != LIST_ITEMDEMANDBASESOURCETYPE_VALUE)
		{
			throw new Exception("Expected LIST_ITEMDEMANDBASESOURCETYPE_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		arr = new List<ItemDemandBase.SourceType>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out ItemDemandBase.SourceType value, buffer, offset);
			arr.Add(value);
		}
		return offset;
	}

	/// <summary>
	/// The TerrainId list has its own list tag, separate from the tag the TerrainId hash set uses
	/// further down, so a list and a set of the same element type cannot be confused when decoding.
	/// </summary>
	public static int Encode(List<TerrainId> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = LIST_TERRAINTYPE_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (TerrainId item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out List<TerrainId> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != LIST_TERRAINTYPE_VALUE)
		{
			throw new Exception("Expected LIST_TERRAINTYPE_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		arr = new List<TerrainId>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out TerrainId value, buffer, offset);
			arr.Add(value);
		}
		return offset;
	}

	public static int Encode(List<ItemID> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = LIST_ITEMID_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (ItemID item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out List<ItemID> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != LIST_ITEMID_VALUE)
		{
			throw new Exception("Expected LIST_ITEMID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		arr = new List<ItemID>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out ItemID value, buffer, offset);
			arr.Add(value);
		}
		return offset;
	}

	/// <summary>
	/// Lists of ModEntry.Type follow the same scheme: tag, count, then each value in order.
	/// </summary>
	public static int Encode(List<ModEntry.Type> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = LIST_MODENTRYTYPE_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (ModEntry.Type item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out List<ModEntry.Type> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != LIST_MODENTRYTYPE_VALUE)
		{
			throw new Exception("Expected LIST_MODENTRYTYPE_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count;
		offset = Decode(out count, buffer, offset);
		arr = new List<ModEntry.Type>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out ModEntry.Type value, buffer, offset);
			arr.Add(value);
		}
		return offset;
	}

	/// <summary>
	/// The NaturalResourceID list tag is separate from the tags of the NaturalResourceID queue and
	/// set below, so each shape needs its own decoder.
	/// </summary>
	public static int Encode(List<NaturalResourceID> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = LIST_NATURALRESOURCEID_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (NaturalResourceID item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out List<NaturalResourceID> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != LIST_NATURALRESOURCEID_VALUE)
		{
			throw new Exception("Expected LIST_NATURALRESOURCEID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		arr = new List<NaturalResourceID>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out NaturalResourceID value, buffer, offset);
			arr.Add(value);
		}
		return offset;
	}

	public static int Encode(List<FloraID> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = LIST_FLORAID_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (FloraID item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out List<FloraID> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != LIST_FLORAID_VALUE)
		{
			throw new Exception("Expected LIST_FLORAID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count;
		offset = Decode(out count, buffer, offset);
		arr = new List<FloraID>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out FloraID value, buffer, offset);
			arr.Add(value);
		}
		return offset;
	}

	/// <summary>
	/// The train-related ID lists (trains, engines, hoppers) each have a separate tag, even though
	/// their encoders are otherwise identical.
	/// </summary>
	public static int Encode(List<TrainID> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = LIST_TRAINID_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (TrainID item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out List<TrainID> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != LIST_TRAINID_VALUE)
		{
			throw new Exception("Expected LIST_TRAINID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count;
		offset = Decode(out count, buffer, offset);
		arr = new List<TrainID>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out TrainID value, buffer, offset);
			arr.Add(value);
		}
		return offset;
	}

	public static int Encode(List<TrainEngineID> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = LIST_TRAINENGINEID_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (TrainEngineID item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out List<TrainEngineID> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != LIST_TRAINENGINEID_VALUE)
		{
			throw new Exception("Expected LIST_TRAINENGINEID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		arr = new List<TrainEngineID>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out TrainEngineID value, buffer, offset);
			arr.Add(value);
		}
		return offset;
	}

	public static int Encode(List<TrainHopperID> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = LIST_TRAINHOPPERID_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (TrainHopperID item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out List<TrainHopperID> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != LIST_TRAINHOPPERID_VALUE)
		{
			throw new Exception("Expected LIST_TRAINHOPPERID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		arr = new List<TrainHopperID>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out TrainHopperID value, buffer, offset);
			arr.Add(value);
		}
		return offset;
	}

	/// <summary>
	/// Age lists use the same layout, and an empty list still writes its tag and a zero count.
	/// </summary>
	public static int Encode(List<Age> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = LIST_AGE_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (Age item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out List<Age> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != LIST_AGE_VALUE)
		{
			throw new Exception("Expected LIST_AGE_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		arr = new List<Age>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out Age value, buffer, offset);
			arr.Add(value);
		}
		return offset;
	}

	/// <summary>
	/// foreach walks a Queue from front to back without removing anything, so the queue passed in
	/// is left unchanged and its elements are written in dequeue order.
	/// </summary>
	public static int Encode(Queue<AILogic.JobType> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = QUEUE_JOBTYPE_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (AILogic.JobType item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Queue<AILogic.JobType> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != QUEUE_JOBTYPE_VALUE)
		{
			throw new Exception("Expected QUEUE_JOBTYPE_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		arr = new Queue<AILogic.JobType>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out AILogic.JobType value, buffer, offset);
			// Enqueuing in read order restores the original front-to-back order, so the first
			// value dequeued after decoding is the one that was at the front when it was encoded.
			arr.Enqueue(value);
		}
		return offset;
	}

	/// <summary>
	/// AdviceType queues use their own queue tag and the same front-to-back element order as the
	/// job queue above.
	/// </summary>
	public static int Encode(Queue<AdviceType> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = QUEUE_ADVICETYPE_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (AdviceType item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Queue<AdviceType> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != QUEUE_ADVICETYPE_VALUE)
		{
			throw new Exception("Expected QUEUE_ADVICETYPE_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		arr = new Queue<AdviceType>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out AdviceType value, buffer, offset);
			arr.Enqueue(value);
		}
		return offset;
	}

	/// <summary>
	/// Objective type lists follow the plain layout, with no presence flag, so arr must not be
	/// null.
	/// </summary>
	public static int Encode(List<TutorialObjective.Type> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = LIST_TUTORIAL_OBJECTIVES_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (TutorialObjective.Type item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out List<TutorialObjective.Type> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != LIST_TUTORIAL_OBJECTIVES_VALUE)
		{
			throw new Exception("Expected LIST_TUTORIAL_OBJECTIVES_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		arr = new List<TutorialObjective.Type>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out TutorialObjective.Type value, buffer, offset);
			arr.Add(value);
		}
		return offset;
	}

	/// <summary>
	/// Set enumeration order is not under this code's control, so two equal sets may be written
	/// with their elements in different orders. Only membership survives the round trip.
	/// </summary>
	public static int Encode(HashSet<byte> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = HASHSET_BYTE_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (byte item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out HashSet<byte> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != HASHSET_BYTE_VALUE)
		{
			throw new Exception("Expected HASHSET_BYTE_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		arr = new HashSet<byte>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out byte value, buffer, offset);
			// Add ignores a value that is already present, so a buffer that lists the same byte
			// twice gives a set smaller than the stored count.
			arr.Add(value);
		}
		return offset;
	}

	/// <summary>
	/// Unlike the plain set encoders, this one accepts null. After the tag it writes a presence
	/// flag, 1 for a set and byte.MaxValue for null, and only for a set does it follow with the
	/// count and elements. For example, a null set writes the tag and then 255. The set {7} writes
	/// the tag, 1, a count of 1, and then 7.
	/// </summary>
	public static int Encode(HashSet<int> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = HASHSET_INT_VALUE;
		if (arr != null)
		{
			offset = Encode((byte)1, buffer, offset);
			offset = Encode(arr.Count, buffer, offset);
			foreach (int item in arr)
			{
				offset = Encode(item, buffer, offset);
			}
		}
		else
		{
			offset = Encode(byte.MaxValue, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out HashSet<int> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != HASHSET_INT_VALUE)
		{
			throw new Exception("Expected HASHSET_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		// arr starts as null so that the out parameter is assigned even when the flag says no set
		// was stored.
		arr = null;
		offset = Decode(out byte presenceFlag, buffer, offset);
		// Any flag value other than byte.MaxValue counts as present, not only the 1 the encoder
		// writes. A null set stores no count, so this branch must be skipped in that case or the
		// following data would be read as a count.
		if (presenceFlag != byte.MaxValue)
		{
			int count = 0;
			offset = Decode(out count, buffer, offset);
			arr = new HashSet<int>();
			for (int i = 0; i < count; i++)
			{
				offset = Decode(out int value, buffer, offset);
				arr.Add(value);
			}
		}
		return offset;
	}

	/// <summary>
	/// Uses the same presence-flag layout as the int set. Each string goes through the string
	/// Encode overload, whose own format decides how much space each element takes.
	/// </summary>
	public static int Encode(HashSet<string> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = HASHSET_STRING_VALUE;
		if (arr != null)
		{
			offset = Encode((byte)1, buffer, offset);
			offset = Encode(arr.Count, buffer, offset);
			foreach (string item in arr)
			{
				offset = Encode(item, buffer, offset);
			}
		}
		else
		{
			offset = Encode(byte.MaxValue, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out HashSet<string> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != HASHSET_STRING_VALUE)
		{
			throw new Exception("Expected HASHSET_STRING_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		arr = null;
		offset = Decode(out byte presenceFlag, buffer, offset);
		if (presenceFlag != byte.MaxValue)
		{
			int count = 0;
			offset = Decode(out count, buffer, offset);
			arr = new HashSet<string>();
			for (int i = 0; i < count; i++)
			{
				string value = "";
				offset = Decode(out value, buffer, offset);
				arr.Add(value);
			}
		}
		return offset;
	}

	/// <summary>
	/// A nullable FloraID set with the flag layout. Unlike the ID sets further down, its decoder
	/// builds the set with the default equality comparer.
	/// </summary>
	public static int Encode(HashSet<FloraID> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = HASHSET_FLORAID_VALUE;
		if (arr != null)
		{
			offset = Encode((byte)1, buffer, offset);
			offset = Encode(arr.Count, buffer, offset);
			foreach (FloraID item in arr)
			{
				offset = Encode(item, buffer, offset);
			}
		}
		else
		{
			offset = Encode(byte.MaxValue, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out HashSet<FloraID> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != HASHSET_FLORAID_VALUE)
		{
			throw new Exception("Expected HASHSET_FLORAID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		arr = null;
		offset = Decode(out byte presenceFlag, buffer, offset);
		if (presenceFlag != byte.MaxValue)
		{
			int count = 0;
			offset = Decode(out count, buffer, offset);
			// With no comparer passed, duplicate detection relies on FloraID's own Equals and
			// GetHashCode.
			arr = new HashSet<FloraID>();
			for (int i = 0; i < count; i++)
			{
				offset = Decode(out FloraID value, buffer, offset);
				arr.Add(value);
			}
		}
		return offset;
	}

	/// <summary>
	/// ItemID queues use the plain layout with no presence flag, and elements are written in
	/// dequeue order.
	/// </summary>
	public static int Encode(Queue<ItemID> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = QUEUE_ITEMID_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (ItemID item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Queue<ItemID> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != QUEUE_ITEMID_VALUE)
		{
			throw new Exception("Expected QUEUE_ITEMID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		arr = new Queue<ItemID>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out ItemID value, buffer, offset);
			arr.Enqueue(value);
		}
		return offset;
	}

	/// <summary>
	/// Item.Category queues are tagged separately from ItemID queues, so each must be read by its
	/// own decoder.
	/// </summary>
	public static int Encode(Queue<Item.Category> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = QUEUE_ITEMCATEGORY_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (Item.Category item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Queue<Item.Category> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != QUEUE_ITEMCATEGORY_VALUE)
		{
			throw new Exception("Expected QUEUE_ITEMCATEGORY_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		arr = new Queue<Item.Category>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out Item.Category value, buffer, offset);
			arr.Enqueue(value);
		}
		return offset;
	}

	public static int Encode(Queue<NaturalResourceID> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = QUEUE_NATURALRESOURCEID_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (NaturalResourceID item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Queue<NaturalResourceID> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != QUEUE_NATURALRESOURCEID_VALUE)
		{
			throw new Exception("Expected QUEUE_NATURALRESOURCEID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		arr = new Queue<NaturalResourceID>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out NaturalResourceID value, buffer, offset);
			arr.Enqueue(value);
		}
		return offset;
	}

	/// <summary>
	/// The plain ItemID set writes no presence flag, so arr must not be null here. EncodeNullable
	/// below is the variant that handles null.
	/// </summary>
	public static int Encode(HashSet<ItemID> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = HASHSET_ITEMID_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (ItemID item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out HashSet<ItemID> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != HASHSET_ITEMID_VALUE)
		{
			throw new Exception("Expected HASHSET_ITEMID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		// The decoded set uses ItemIDComparer.instance, so later lookups and duplicate checks on
		// it follow that comparer instead of ItemID's default equality.
		arr = new HashSet<ItemID>(ItemIDComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out ItemID value, buffer, offset);
			arr.Add(value);
		}
		return offset;
	}

	/// <summary>
	/// Nullable list variant with the same presence-flag scheme as the int set. Its list tag is
	/// separate from the plain FloraID list, whose layout has no flag, so the two cannot be mixed
	/// up.
	/// </summary>
	public static int EncodeNullable(List<FloraID> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = LIST_NULLABLE_FLORAID_VALUE;
		if (arr != null)
		{
			offset = Encode((byte)1, buffer, offset);
			offset = Encode(arr.Count, buffer, offset);
			foreach (FloraID item in arr)
			{
				offset = Encode(item, buffer, offset);
			}
		}
		else
		{
			offset = Encode(byte.MaxValue, buffer, offset);
		}
		return offset;
	}

	public static int DecodeNullable(out List<FloraID> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != LIST_NULLABLE_FLORAID_VALUE)
		{
			throw new Exception("Expected LIST_NULLABLE_FLORAID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		// Both branches below assign arr, as the out parameter requires. byte.MaxValue is the only
		// flag value that gives null.
		byte presenceFlag = 0;
		offset = Decode(out presenceFlag, buffer, offset);
		if (presenceFlag != byte.MaxValue)
		{
			int count = 0;
			offset = Decode(out count, buffer, offset);
			arr = new List<FloraID>();
			for (int i = 0; i < count; i++)
			{
				// Elements are added in buffer order, as in the plain list decoders.
				offset = Decode(out FloraID value, buffer, offset);
				arr.Add(value);
			}
		}
		else
		{
			arr = null;
		}
		return offset;
	}

	/// <summary>
	/// Writes the same tag as the plain Encode(HashSet&lt;ItemID&gt;) but adds a presence flag
	/// after it, so the tag check alone cannot tell the two layouts apart. Data written here must
	/// be read with DecodeNullable, and data from the plain encoder with Decode. Mixing them would
	/// read the flag as part of the count, or the count as the flag.
	/// </summary>
	public static int EncodeNullable(HashSet<ItemID> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = HASHSET_ITEMID_VALUE;
		if (arr != null)
		{
			offset = Encode((byte)1, buffer, offset);
			offset = Encode(arr.Count, buffer, offset);
			foreach (ItemID item in arr)
			{
				offset = Encode(item, buffer, offset);
			}
		}
		else
		{
			offset = Encode(byte.MaxValue, buffer, offset);
		}
		return offset;
	}

	public static int DecodeNullable(out HashSet<ItemID> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != HASHSET_ITEMID_VALUE)
		{
			throw new Exception("Expected HASHSET_ITEMID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		byte presenceFlag;
		offset = Decode(out presenceFlag, buffer, offset);
		if (presenceFlag != byte.MaxValue)
		{
			int count = 0;
			offset = Decode(out count, buffer, offset);
			// Uses the same comparer as the plain decoder, so a set read by either path behaves
			// the same in lookups.
			arr = new HashSet<ItemID>(ItemIDComparer.instance);
			for (int i = 0; i < count; i++)
			{
				offset = Decode(out ItemID value, buffer, offset);
				arr.Add(value);
			}
		}
		else
		{
			arr = null;
		}
		return offset;
	}

	/// <summary>
	/// TerrainId sets have a tag different from TerrainId lists. The decoder rebuilds them with
	/// FloorTileLayerTerrainTypeComparer.instance.
	/// </summary>
	public static int Encode(HashSet<TerrainId> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = HASHSET_FLOORTILELAYERTERRAINTYPE_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (TerrainId item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out HashSet<TerrainId> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != HASHSET_FLOORTILELAYERTERRAINTYPE_VALUE)
		{
			throw new Exception("Expected HASHSET_FLOORTILELAYERTERRAINTYPE_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		arr = new HashSet<TerrainId>(FloorTileLayerTerrainTypeComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out TerrainId value, buffer, offset);
			arr.Add(value);
		}
		return offset;
	}

	/// <summary>
	/// The tag here is the literal 145 rather than a named constant. The decoder checks for the
	/// same literal, so the two must be changed together.
	/// </summary>
	public static int Encode(HashSet<TerrainCategory> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = 145;
		offset = Encode(arr.Count, buffer, offset);
		foreach (TerrainCategory item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out HashSet<TerrainCategory> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != 145)
		{
			throw new Exception("Expected HASHSET_FLOORTILELAYERTERRAINTYPE_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count;
		offset = Decode(out count, buffer, offset);
		// The decoded set uses TerrainCategoryComparer.instance for its membership rules.
		arr = new HashSet<TerrainCategory>(TerrainCategoryComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out TerrainCategory value, buffer, offset);
			arr.Add(value);
		}
		return offset;
	}

	/// <summary>
	/// NaturalResourceID sets use the plain layout, so arr must not be null.
	/// </summary>
	public static int Encode(HashSet<NaturalResourceID> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = HASHSET_NATURALRESOURCEID_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (NaturalResourceID item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out HashSet<NaturalResourceID> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != HASHSET_NATURALRESOURCEID_VALUE)
		{
			throw new Exception("Expected HASHSET_NATURALRESOURCEID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		// The decoder passes NaturalResourceIDComparer.instance, so duplicates are judged by that
		// comparer when elements are added.
		arr = new HashSet<NaturalResourceID>(NaturalResourceIDComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out NaturalResourceID value, buffer, offset);
			arr.Add(value);
		}
		return offset;
	}

	/// <summary>
	/// BoatID sets are written in the plain layout and rebuilt with BoatIDComparer.instance.
	/// </summary>
	public static int Encode(HashSet<BoatID> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = HASHSET_BOATID_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (BoatID item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out HashSet<BoatID> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != HASHSET_BOATID_VALUE)
		{
			throw new Exception("Expected HASHSET_BOATID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		arr = new HashSet<BoatID>(BoatIDComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out BoatID value, buffer, offset);
			arr.Add(value);
		}
		return offset;
	}

	/// <summary>
	/// BuildingID sets have a tag separate from the BuildingID list tag, and the decoder rebuilds
	/// them with BuildingIDComparer.instance.
	/// </summary>
	public static int Encode(HashSet<BuildingID> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = HASHSET_BUILDINGID_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (BuildingID item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out HashSet<BuildingID> arr, byte[] buffer, int offset)
	{
		if (buffer[offset++] != HASHSET_BUILDINGID_VALUE)
		{
			throw new Exception("Expected HASHSET_BUILDINGID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		arr = new HashSet<BuildingID>(BuildingIDComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out BuildingID value, buffer, offset);
			arr.Add(value);
		}
		return offset;
	}

	/// <summary>
	/// Writes a UnitID set in the plain layout: tag, count, then each ID, with no presence flag, so
	/// arr must not be null. Element order follows the set's own enumeration.
	/// </summary>
	public static int Encode(HashSet<UnitID> arr, byte[] buffer, int offset)
	{
		buffer[offset++] = HASHSET_UNITID_VALUE;
		offset = Encode(arr.Count, buffer, offset);
		foreach (UnitID item in arr)
		{
			offset = Encode(item, buffer, offset);
		}
		return offset;
	}
}
