/*
 * Micro-benchmark harness run as a Unity component. Start stores it as the static instance and
 * launches a coroutine that waits half a second and builds test data. The coroutine then times
 * three ways of sorting 99,999 route solutions, five runs each, and logs the results.
 * RunBench(count, action) times each call with realtimeSinceStartup, and Process turns the
 * durations into a log string that starts with the average. The other Run* methods are paired
 * variants of one small operation, meant to be passed to RunBench the same way. Several of them
 * read p, pList, bList, entityList or itemList, which must be assigned before those methods run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Benchmarking : BaseMonoBehaviour
{
    /// <summary>
    /// Set in Start. CustomUpdate2, RunEntityUpdate*, RunListAccess1 and DoTest2 read through it,
    /// so it must be set before any of them runs.
    /// </summary>
    public static Benchmarking instance;

    private Player p;
    /// <summary>
    /// Read by RunCountCheck2 and RunTimestampCheck2. The latter indexes it from 0 to playerCount -
    /// 1, so it needs at least playerCount entries.
    /// </summary>
    private List<Player> pList;
    private Dictionary<int, Player> pList2;
    private int playerCount;
    private List<Building> bList;
    private List<BenchmarkEntityClass> entityList;
    private List<Item> itemList;
    /// <summary>
    /// First instance made in the coroutine's setup loop, used as the lookup key in
    /// RunHashSetEqualityCheck1.
    /// </summary>
    BenchmarkEntityClass checkClass;
    BenchmarkEntityClass2 checkClass2;
    Game game;
    /// <summary>
    /// Read through instance in RunListAccess1 and DoTest2, to compare passing a value with reading
    /// a field.
    /// </summary>
    float time = 12;
    public int gameTime = 4;
    /// <summary>
    /// Filled with keys 0 to 999,999 by the assignment checks; the dict checks increment only keys
    /// already present.
    /// </summary>
    Dictionary<int, int> dictEntityList = new Dictionary<int, int>();
    Dictionary<int, List<byte>> timestamps = new Dictionary<int, List<byte>>();
    /// <summary>
    /// The sort checks index this by benchmarkId values 0 to 199, so each of those ids needs an
    /// entry or the indexer throws KeyNotFoundException.
    /// </summary>
    Dictionary<byte, byte> itemTransportPriorities = new Dictionary<byte, byte>();

    private Queue<BenchmarkEntityClass> testQueue = new Queue<BenchmarkEntityClass>();
    private List<BenchmarkEntityClass> testList1 = new List<BenchmarkEntityClass>();
    private List<BenchmarkEntityClass> testList2 = new List<BenchmarkEntityClass>();

    private HashSet<BenchmarkEntityClass> testHashSet = new HashSet<BenchmarkEntityClass>();
    private HashSet<BenchmarkEntityClass2> testHashSet2 = new HashSet<BenchmarkEntityClass2>();

    private int entityCount = 20000;
    /// <summary>
    /// BenchmarkEntityClass has no equality override, so == compares references and these two
    /// objects with equal a test false.
    /// </summary>
    private BenchmarkEntityClass testEquality1AObj = new BenchmarkEntityClass { a = 2 };
    private BenchmarkEntityClass testEquality1BObj = new BenchmarkEntityClass { a = 2 };

    /// <summary>
    /// BenchmarkEntityClass2 compares by a, so Equals on these two returns true.
    /// </summary>
    private BenchmarkEntityClass2 testEquality2AObj = new BenchmarkEntityClass2 { a = 2 };
    private BenchmarkEntityClass2 testEquality2BObj = new BenchmarkEntityClass2 { a = 2 };

    private List<RoutePathfinderTransportRouteSolution> transportRouteSolutions = new List<RoutePathfinderTransportRouteSolution>();

    /// <summary>
    /// Built in the coroutine from four AreaType values. RunArrayCheck1 indexes it by
    /// (int)AreaType.GRASSLAND, which must fall in 0 to 3.
    /// </summary>
    int[] heightData;
    int heightData1 = 4;

    private void Start()
    {
        // Assigned before the coroutine starts, so benchmarked code that reads the static instance
        // finds this object.
        instance = this;
        StartCoroutine(RunBench());
    }

    IEnumerator RunBench()
    {
        Debug.Log("running benchmarks...");
        yield return new WaitForSeconds(0.5f);

        heightData = new int[] { (int)AreaType.WILDNERNESS, (int)AreaType.GRASSLAND, (int)AreaType.FARMLAND, (int)AreaType.SEA };

        for (int i = 0; i < entityCount; i++)
        {
            BenchmarkEntityClass b1 = new BenchmarkEntityClass();
            if (checkClass == null)
            {
                checkClass = b1;
            }
            BenchmarkEntityClass2 b2 = new BenchmarkEntityClass2();
            if (checkClass2 == null)
            {
                checkClass2 = b2;
            }

            testHashSet.Add(b1);
            // Every BenchmarkEntityClass2 here has a = 0 and they compare equal, so only the first
            // Add succeeds and testHashSet2 ends with one element. testHashSet holds all 20,000
            // distinct references.
            testHashSet2.Add(b2);
        }

        // Each RunSort* call repopulates the list, so this fill is replaced before any timed sort.
        for (int i = 0; i < 99999; i++)
        {
            transportRouteSolutions.Add(new RoutePathfinderTransportRouteSolution { cost = UnityEngine.Random.Range(0, 9999999) });
        }

        // Number of timed runs per benchmark.
        int c = 5;
        
        // Each RunSort* repopulates with random costs inside the timed call, so every measured
        // time includes building 99,999 objects as well as sorting. RunSort2 is measured first.
        string logSort2 = Process(RunBench(c, RunSort2));
        string logSort1 = Process(RunBench(c, RunSort1));
        string logSort0 = Process(RunBench(c, RunSort0));

        Debug.Log(logSort2);
        Debug.Log(logSort1);
        Debug.Log(logSort0);
    }

    void PopulateTransportRouteSolutions()
    {
        // Clear stops the list growing across runs. Integer Random.Range excludes its maximum, so
        // costs fall in 0 to 9,999,998.
        transportRouteSolutions.Clear();
        for (int i = 0; i < 99999; i++)
        {
            transportRouteSolutions.Add(new RoutePathfinderTransportRouteSolution { cost = UnityEngine.Random.Range(0, 9999999) });
        }
    }

    void RunSort0()
    {
        PopulateTransportRouteSolutions();
        // Passes the Comparison method as a method group, converted to a Comparison delegate on
        // each call; RunSort1 and RunSort2 pass identical lambdas instead.
        transportRouteSolutions.Sort(Comparison);
    }

    int Comparison(RoutePathfinderTransportRouteSolution x, RoutePathfinderTransportRouteSolution y)
    {
        // Orders by ascending cost. List.Sort is not stable, so solutions with equal cost may end
        // up in any order.
        return x.cost.CompareTo(y.cost);
    }

    
    void RunSort1()
    {
        PopulateTransportRouteSolutions();
        transportRouteSolutions.Sort((RoutePathfinderTransportRouteSolution sol1, RoutePathfinderTransportRouteSolution sol2) => {
            return sol1.cost.CompareTo(sol2.cost);
        });
    }

    void RunSort2()
    {
        PopulateTransportRouteSolutions();
        transportRouteSolutions.Sort((RoutePathfinderTransportRouteSolution sol1, RoutePathfinderTransportRouteSolution sol2) => {
            return sol1.cost.CompareTo(sol2.cost);
        });
    }


    void RunDictAssignmentCheck1()
    {
        dictEntityList.Clear();
        // Add throws on a duplicate key, so the Clear above is required for repeated runs.
        // RunDictAssignmentCheck2 uses the indexer, which overwrites instead.
        for (int i = 0; i < 1000000; i++)
        {
            dictEntityList.Add(i, i);
        }
    }

    void RunDictAssignmentCheck2()
    {
        dictEntityList.Clear();
        for (int i = 0; i < 1000000; i++)
        {
            dictEntityList[i] = i;
        }
    }

    void RunDataEncodeCheck1()
    {
        int data = 0;
        int index = 0;
        // The buffer is allocated inside the method, so the allocation is part of the measured
        // time. Each of the 100,000 calls advances index by what Encode returns.
        byte[] buffer = new byte[99999999];
        for (int i = 0; i < 100000; i++)
        {
            // The cast selects the byte overload of Encode; RunDataEncodeCheck2 passes the int.
            index = DataEncoder.Encode((byte)data, buffer, index);
        }
    }

    void RunDataEncodeCheck2()
    {
        int data = 0;
        int index = 0;
        byte[] buffer = new byte[99999999];
        for (int i = 0; i < 100000; i++)
        {
            index = DataEncoder.Encode(data, buffer, index);
        }
    }

    void RunArrayCheck1()
    {
        for (int i = 0; i < 1000000; i++)
        {
            // An array read indexed by an enum value, compared with the plain field read in
            // RunArrayCheck2.
            int d = heightData[(int)AreaType.GRASSLAND];
        }
    }

    void RunArrayCheck2()
    {
        for (int i = 0; i < 1000000; i++)
        {
            int d = heightData1;
        }
    }

    void RunQueueListAddCheck1()
    {
        for (int i = 0; i < entityCount; i++)
        {
            testQueue.Enqueue(new BenchmarkEntityClass());
        }
    }

    void RunQueueListAddCheck2()
    {
        for (int i = 0; i < entityCount; i++)
        {
            testList1.Add(new BenchmarkEntityClass());
        }
        // Builds the queue from the list in one step. testList1 keeps its items, which
        // RunQueueListCheck2 later removes.
        testQueue = new Queue<BenchmarkEntityClass>(testList1);
    }

    void RunQueueListCheck1()
    {
        for (int i = 0; i < entityCount; i++)
        {
            // Dequeue throws InvalidOperationException on an empty queue, so at least entityCount
            // items must be queued first.
            testQueue.Dequeue();
        }
    }

    void RunQueueListCheck2()
    {
        for (int i = 0; i < entityCount; i++)
        {
            // Removing index 0 shifts every remaining element down, unlike dequeuing or removing
            // from the end.
            testList1.RemoveAt(0);
        }
    }

    void RunQueueListCheck3()
    {
        int count = entityCount;
        // Post-decrement makes the first removed index 19,999 and the last 0, so testList2 must
        // hold at least entityCount items and no elements shift.
        while (count-- > 0)
        {
            testList2.RemoveAt(count);
        }
    }

    /// <summary>
    /// Near-empty loop giving a baseline for the other 100,000-iteration checks.
    /// </summary>
    void RunReferenceCheck0()
    {
        int status = (int)BuildingStatus.OPERATIONAL;
        for (int l = 0; l < 100000; l++)
        {
        }
    }

    void RunReferenceCheck1()
    {
        for (int l = 0; l < 100000; l++)
        {
            AreaType areaType = (AreaType)FloorData.seaLevel;
        }
    }

    void RunReferenceCheck2()
    {
        for (int l = 0; l < 100000; l++)
        {
        }
    }

    void RunReferenceCheck3()
    {
        for (int l = 0; l < 100000; l++)
        {
        }
    }

    void RunCountCheck1()
    {
        int l = 0;
        for (int i = 0; i < 1000000; i++)
        {
            // Reads a cached count field, compared with pList.Count in RunCountCheck2.
            l += playerCount;
        }
    }

    void RunCountCheck2()
    {
        int l = 0;
        for (int i = 0; i < 1000000; i++)
        {
            l += pList.Count;
        }
    }

    void RunConversionCheck1()
    {
        BuildingID typeId = BuildingID.Lumberjack_Hut;
        for (int i = 0; i < 100000; i++)
        {
        }
    }

    void RunConversionCheck2()
    {
        int asInt = 3;
        for (int i = 0; i < 100000; i++)
        {
        }
    }

    void RunConversionCheck3()
    {
        byte asInt = 3;
        for (int i = 0; i < 100000; i++)
        {
        }
    }

    void RunSortCheck1()
    {
        List<Item> items = new List<Item>();
        for (int i = 0; i < 400; i++)
        {
            // Random.Range(0, 200) yields 0 to 199, so the cast to byte never wraps.
            items.Add(new Item { benchmarkId = (byte)UnityEngine.Random.Range(0, 200) });
        }
        items.Sort(delegate (Item item1, Item item2) {
            byte priority1 = itemTransportPriorities[item1.benchmarkId];
            byte priority2 = itemTransportPriorities[item2.benchmarkId];
            if (priority1 < priority2)
            {
                return -1;
            }
            else if (priority1 > priority2)
            {
                return 1;
            }
            else
            {
                // Equal priorities fall back to byteTypeId, a second sort key that RunSortCheck2
                // lacks.
                return item1.byteTypeId.CompareTo(item2.byteTypeId);
            }
        });
    }

    void RunSortCheck2()
    {
        List<Item> items = new List<Item>();
        for (int i = 0; i < 400; i++)
        {
            items.Add(new Item { benchmarkId = (byte)UnityEngine.Random.Range(0, 200) });
        }
        items.Sort(delegate (Item item1, Item item2) {
            return itemTransportPriorities[item1.benchmarkId].CompareTo(itemTransportPriorities[item2.benchmarkId]);
        });
    }

    void RunTimestampCheck1()
    {
        List<byte> ts;
        for (int i = 0; i < 1000; i++)
        {
            // ts is set to null for any key that is absent.
            timestamps.TryGetValue(i, out ts);
        }
    }

    void RunTimestampCheck2()
    {
        for (int i = 0; i < 1000; i++)
        {
            for (int j = 0; j < playerCount; j++)
            {
                double time = pList[j].nextEnergyTimestamp;
            }
        }
    }

    void RunCastCheck1()
    {
        for (int i = 0; i < 1000000; i++)
        {
            UnityEngine.Random.Range(0f, 999999f);
        }
    }

    void RunCastCheck2()
    {
        for (int i = 0; i < 1000000; i++)
        {
            // Floors to an int and stores it back as a float, adding that conversion to the random
            // draw timed in RunCastCheck1.
            float test = UnityEngine.Mathf.FloorToInt(UnityEngine.Random.Range(0f, 999999f));
        }
    }

    private void RunLinqCheck1()
    {
        for (int i = 0; i < 1000; i++)
        {
            // Range(0, 255) yields 0 to 254. This variant compares pTypeId0 with an int, while
            // RunLinqCheck2 compares pTypeId1 with a byte.
            int rnd = UnityEngine.Random.Range(0, 255);
            // FindAll builds a new list of all matches only to read its Count, so each of the
            // 1,000 passes scans the whole list and allocates.
            int count = itemList.FindAll((Item _item) => { return _item.pTypeId0 == rnd; }).Count;
        }
    }

    private void RunLinqCheck2()
    {
        for (int i = 0; i < 1000; i++)
        {
            byte rnd = (byte)UnityEngine.Random.Range(0, 255);
            int count = itemList.FindAll((Item _item) => { return _item.pTypeId1 == rnd; }).Count;
        }
    }

    private void RunDictCheck1()
    {
        for (int i = 0; i < 1000000; i++)
        {
            // ContainsKey followed by ++ on the indexer looks the key up three times.
            // RunDictCheck2 does TryGetValue plus one set, which is two lookups.
            if (dictEntityList.ContainsKey(i))
            {
                dictEntityList[i]++;
            }
        }
    }

    private void RunDictCheck2()
    {
        int val = 0;
        for (int i = 0; i < 1000000; i++)
        {
            if (dictEntityList.TryGetValue(i, out val))
            {
                dictEntityList[i] = val + 1;
            }
        }
    }

    private void RunEntityUpdate1()
    {
        int i = entityList.Count - 1;
        // The time is read once and passed to every entity; RunEntityUpdate2 makes each entity
        // read it through the static instance.
        int currentTime = instance.gameTime;
        while (i >= 0)
        {
            entityList[i].CustomUpdate1(currentTime);
            i--;
        }
    }

    private void RunEntityUpdate2()
    {
        int i = entityList.Count - 1;
        int currentTime = instance.gameTime;
        while (i >= 0)
        {
            entityList[i].CustomUpdate2();
            i--;
        }
    }

    private void RunListAccess1()
    {
        int i = bList.Count - 1;
        // Copies time once and passes it in, while in RunListAccess2 DoTest2 reads instance.time
        // on every call. The loop runs bList.Count times.
        float time = instance.time;
        while (i >= 0)
        {
            DoTest(time, "a");
            i--;
        }
    }

    void RunListAccess2()
    {
        int i = bList.Count - 1;
        while (i >= 0)
        {
            DoTest2("a");
            i--;
        }
    }

    void DoTest(float time, string bob)
    {
        float timePlusOne = time + 1f;
    }

    void DoTest2(string bob)
    {
        float timePlusOne = instance.time + 1f;
    }

    void RunAccess1()
    {
        for (int j = 0; j < 1000000; j++)
        {
            int gameID = p.gameId;
        }
    }

    void RunEqualityCheck1()
    {
        for (int j = 0; j < 1000000; j++)
        {
            // With no operator overload this is a reference comparison, so it is false for these
            // two distinct objects on every pass.
            bool check = testEquality1AObj == testEquality1BObj;
        }
    }

    void RunEqualityCheck2()
    {
        for (int j = 0; j < 1000000; j++)
        {
            // The typed Equals(BenchmarkEntityClass2) overload is chosen, which compares a without
            // a cast.
            bool check = testEquality2AObj.Equals(testEquality2BObj);
        }
    }


    void RunHashSetEqualityCheck1()
    {
        for (int j = 0; j < 1000000; j++)
        {
            // Uses default reference hashing against 20,000 entries; testHashSet2 holds one
            // element and hashes by a.
            bool check = testHashSet.Contains(checkClass);
        }
    }

    void RunHashSetEqualityCheck2()
    {
        for (int j = 0; j < 1000000; j++)
        {
            bool check = testHashSet2.Contains(checkClass2);
        }
    }


    /// <summary>
    /// Runs the action count times and returns one elapsed time in seconds per run.
    /// realtimeSinceStartup ignores timeScale. A count of zero or less gives an empty list.
    /// </summary>
    List<float> RunBench(int count, Action run)
    {
        int i = count;
        float startTime;
        List<float> times = new List<float>();
        while (i > 0)
        {
            startTime = Time.realtimeSinceStartup;
            run();
            times.Add(Time.realtimeSinceStartup - startTime);
            i--;
        }
        return times;
    }

    /// <summary>
    /// For durations 0.1 and 0.3 the log is "AVG: 0.2" followed by one line per run. An empty list
    /// gives an average of NaN, since 0f / 0 is NaN for floats.
    /// </summary>
    string Process(List<float> logTimes)
    {
        string log = "";
        float totalTime = 0;
        for (int i = 0; i < logTimes.Count; i++)
        {
            totalTime += logTimes[i];
            log += $"{logTimes[i].ToString()}\n";
        }
        log = "AVG: " + (totalTime / logTimes.Count) + "\n" + log;
        return log;
    }
}


/// <summary>
/// Keeps default reference equality and hashing, as the baseline against BenchmarkEntityClass2.
/// </summary>
public class BenchmarkEntityClass
{
    public int a;

    public int CustomUpdate1(int gameTime)
    {
        return 2 * gameTime;
    }

    /// <summary>
    /// Reads the game time through the static instance, which must already be set.
    /// </summary>
    public int CustomUpdate2()
    {
        return 2 * Benchmarking.instance.gameTime;
    }
}

/// <summary>
/// Same as BenchmarkEntityClass but with equality and hashing defined by a, so instances with equal
/// a count as one in a HashSet.
/// </summary>
public class BenchmarkEntityClass2
{
    public int a;

    public int CustomUpdate1(int gameTime)
    {
        return 2 * gameTime;
    }

    public int CustomUpdate2()
    {
        return 2 * Benchmarking.instance.gameTime;
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        // as yields null for any other type, so a mismatched type returns false rather than
        // throwing.
        BenchmarkEntityClass2 e = obj as BenchmarkEntityClass2;
        if (e == null)
        {
            return false;
        }

        return (a == e.a);
    }

    public bool Equals(BenchmarkEntityClass2 p)
    {
        if (p == null)
        {
            return false;
        }

        // Return true if the fields match:
        return (a == p.a);
    }

    /// <summary>
    /// The hash is a itself, consistent with Equals: objects that compare equal hash the same.
    /// </summary>
    public override int GetHashCode()
    {
        return a;
    }
}
