using System.Diagnostics;
using System.Threading;
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using UnityEngine;
using System.Linq;
using System.Net;

public class InstanceManager : MonoBehaviour
{
	/// <summary>
	/// Each camera entry is 1548 bytes, but the reads and writes only touch 3 + 128 * 3 ints (1548
	/// bytes), so the byte stride and that int count must stay equal.
	/// </summary>
	const int STRIDE = 1548;

	static readonly byte[] MAGIC = new byte[] { 0x56, 0x53, 0x46, 0x53, 0x48, 0x4d, 0x45, 0x4d }; // magic identifier
	/// <summary>
	/// 12 header bytes plus 1024 entries of 1548 bytes each gives 1,585,164 bytes; camera ids 0 to
	/// 1023 each index one entry.
	/// </summary>
	const int SHMEM_LEN = 8 + 4 + (1024 * STRIDE); // [uint64 (magic), int32 (instance id count)] + [1024 * entry]
	// entry: [int32 (leader instance), int32 (leader pid), int32 (num followers), followers * 128: [int32 (follower instance), int32 (follower pid), int32 (follower port)] (from leader's perspective)]

	static IPAddress localHost = IPAddress.Loopback;
	/// <summary>
	/// The mutex and mapping names are shared by every running copy; renaming either one splits the
	/// copies into separate groups.
	/// </summary>
	static Mutex mutex = new Mutex(false, "VSeeFaceInstanceMutex"); // mutex for shared memory access
	static MemoryMappedFile shmem = OperatingSystem.IsWindows() ? MemoryMappedFile.CreateOrOpen("VSeeFaceInstanceShmem", SHMEM_LEN) : OpenFileMap("VSeeFaceInstanceShmem"); // shared memory
	/// <summary>
	/// Other systems have no named maps: a file of that name and size under /dev/shm (or the temporary
	/// folder) is mapped instead. As with a named map, it starts empty when no other copy has it open.
	/// </summary>
	static MemoryMappedFile OpenFileMap(string name)
	{
		string path = System.IO.Path.Combine(System.IO.Directory.Exists("/dev/shm") ? "/dev/shm" : System.IO.Path.GetTempPath(), name);
		mutex.WaitOne(2000);
		try { using (var alone = new System.IO.FileStream(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None)) alone.SetLength(0); } catch (System.IO.IOException) { }
		var file = new System.IO.FileStream(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
		mutex.ReleaseMutex();
		return MemoryMappedFile.CreateFromFile(file, null, SHMEM_LEN, MemoryMappedFileAccess.ReadWrite, System.IO.HandleInheritability.None, false);
	}
	static MemoryMappedViewAccessor shmemView;
	static bool initialized = false; // initialized?
	static bool isLeader = true; // is leader?
	static bool failed = false; // anything failed?
	static int instanceID = -1; // instance id
	static int cameraID = 1023; // camera id
	static int cameraSlot = -1; // slot in camera
	static int camLeaderID = -1; // leader id of the camera
	static int pid = -1; // our process id
	static int port = -1; // send port
	static float lastUpdate = 0f; // time since last update check
	static EndPoint[] portList = null; // endpoints for followers (leader)

	// initialize, mutex must be aquired
	static void Init()
	{
		try
		{
			// The pid is stored in shared memory so other copies can detect that this process has
			// died.
			pid = Process.GetCurrentProcess().Id;
			if (mutex.WaitOne(2000))
			{
				// check magic
				byte[] storedMagic = new byte[8];
				shmemView = shmem.CreateViewAccessor(0, SHMEM_LEN);
				shmemView.ReadArray<byte>(0, storedMagic, 0, 8);
				// Without the magic the mapping was just created, so it is zeroed and the id
				// counter restarts at 0; otherwise this copy takes the next id.
				if(!storedMagic.SequenceEqual(MAGIC))
				{
					// shmem is empy, clean it and setup instance count
					byte[] empty = new byte[SHMEM_LEN];
					shmemView.WriteArray<byte>(0, empty, 0, SHMEM_LEN);
					shmemView.WriteArray<byte>(0, MAGIC, 0, 8);
					instanceID = 0;
					shmemView.Write(8, ref instanceID); // start at 0 again
				}
				else
				{
					// fetch the shared memory values and update
					shmemView.Read(8, out instanceID);
					// The counter only grows while the mapping stays alive, so ids are never
					// reused until the mapping is created again.
					instanceID += 1;
					shmemView.Write(8, ref instanceID);
				}
				// If a write throws, or the wait finds the mutex abandoned by a copy that died, the
				// catch marks the manager as failed and releases the mutex.
				mutex.ReleaseMutex();
				initialized = true;
			}
			else
			{
				failed = true;
			}
		}
		catch (Exception e)
		{
			try { mutex.ReleaseMutex(); } catch (ApplicationException) { }
			failed = true;
			UnityEngine.Debug.LogError("Initializing instance manager failed: " + e);
		}
	}

	public static void SetPort(int port)
	{
		InstanceManager.port = port;
		SetCamera(cameraID);
	}

	public static void SetNetworkTracking()
	{
		SetCamera(1023);
	}

	// see if any found pids are still alive
	static bool IsProcessAlive(int pid)
	{
		try
		{
			if (pid == InstanceManager.pid)
				return true;
			if(pid == 0)
				return false;
			Process p = Process.GetProcessById(pid);
			if (p != null)
			{
				bool result = !p.HasExited;
				p.Dispose();
				return result;
			}
			return false;
		}
		catch (ArgumentException)
		{
			return false;
		}
	}

	// cleans up a camera for dead instances
	// may change port list and leader
	// mutex must be aquired
	static void CleanCamera(int slotID, bool updatePorts)
	{
		// Entries start after the 12-byte header; camera 2 starts at 12 + 2 * 1548 = 3108.
		int sharedStartByte = 12 + slotID * STRIDE;
		int[] data = new int[STRIDE];
		shmemView.ReadArray<int>(sharedStartByte, data, 0, 1 + 1 + 1 + 128 * 3);
		int leader = data[0];
		int leaderPid = data[1];
		int numFollowers = 0;

		bool newLeader = false;

		List<EndPoint> newPorts = new List<EndPoint>();

		if (updatePorts)
		{
			// Reads the stored leader before any dead-leader check, so camLeaderID reflects shared
			// memory even when leadership does not change.
			camLeaderID = leader;
		}

		// The current process always counts as alive and pid 0 never does, so cleared slots are
		// never treated as live.
		if (!IsProcessAlive(leaderPid))
		{
			// leader is dead
			data[0] = 0;
			data[1] = 0;
			newLeader = true;
			camLeaderID = -1;
		}

		for (int i = 0; i < 128; i++)
		{
			int followerInstance = data[3 + i * 3 + 0];
			int followerPid = data[3 + i * 3 + 1];
			int followerPort = data[3 + i * 3 + 2];

			bool alive = IsProcessAlive(followerPid);

			// Followers are stored as instance + 1, so 0 marks a free slot and instance 0 can
			// still register.
			if (followerInstance > 0 && alive)
			{
				numFollowers++;
				// Converts the stored instance + 1 back to the real instance id.
				followerInstance--; // decrement instance number

				// Our own port is left out so a leader does not forward data to itself.
				if (followerPort != port)
					newPorts.Add(new IPEndPoint(localHost, followerPort));
				// The first live follower in slot order becomes the new leader.
				if (newLeader)
				{
					// make this guy leader
					camLeaderID = followerInstance;
					data[0] = followerInstance;
					data[1] = followerPid;
					if (followerInstance == instanceID)
						isLeader = true;

					newLeader = false;
				}
			}
			else
			{
				// follower entry is not live, clean it
				data[3 + i * 3 + 0] = 0;
				data[3 + i * 3 + 1] = 0;
				data[3 + i * 3 + 2] = 0;
			}
		}

		if (updatePorts)
		{
			if (isLeader)
				portList = newPorts.ToArray();
			else
				portList = null;
		}
		// The follower count is rewritten on every clean, so it always matches the live slots
		// found.
		data[2] = numFollowers;

		shmemView.WriteArray<int>(sharedStartByte, data, 0, 1 + 1 + 1 + 128 * 3);
	}

	// checks who is the leader of the instance manager
	static void CheckLeader()
	{
		try
		{
			// Nothing is done before registration; IsLeader still reports true in that state.
			if (!initialized || failed || cameraSlot < 0)
				return;
			if (cameraID < 0 || cameraID >= 1023)
			{
				isLeader = true;
			}
			if (mutex.WaitOne(2000))
			{
				// Runs with updatePorts set, so the leader's endpoint list is rebuilt on every
				// check.
				CleanCamera(cameraID, true);

				isLeader = camLeaderID == instanceID;
				mutex.ReleaseMutex();
			}
			else
			{
				failed = true;
				isLeader = true;
			}
		}
		catch (Exception e)
		{
			try { mutex.ReleaseMutex(); } catch (ApplicationException) { }
			failed = true;
			isLeader = true;

			UnityEngine.Debug.LogError("Failed to check instance leader: " + e);
		}
	}

	public static void SetCamera(int cameraID)
	{
		try
		{
			if (!initialized || failed)
				return;
			if (mutex.WaitOne(2000))
			{
				// A registered copy is first removed from its entry, so setting the same camera again
				// (a new port) takes no second slot. When switching cameras it clears the leader fields
				// too if it led, so the others can choose a new leader.
				if (cameraSlot >= 0)
				{
					// empty current leader and slot
					int sharedStartByte = 12 + InstanceManager.cameraID * STRIDE;
					int nullData = 0;
					if (isLeader && InstanceManager.cameraID != cameraID)
					{
						shmemView.Write(sharedStartByte + 0, nullData);
						shmemView.Write(sharedStartByte + 4, nullData);
					}
					// Each follower record is 12 bytes after the 12-byte entry header; slot 3
					// begins 12 + 36 = 48 bytes into the entry.
					shmemView.Write(sharedStartByte + 4 + 4 + 4 + cameraSlot * 3 * 4 + 0, nullData);
					shmemView.Write(sharedStartByte + 4 + 4 + 4 + cameraSlot * 3 * 4 + 4, nullData);
					shmemView.Write(sharedStartByte + 4 + 4 + 4 + cameraSlot * 3 * 4 + 8, nullData);
					// clean this camera
					CleanCamera(InstanceManager.cameraID, false);

					cameraSlot = -1;
					camLeaderID = -1;
					isLeader = false; // will not be leader in no cam anymore
				}
				InstanceManager.cameraID = cameraID;
				// Camera id 1023 and negative ids mean no shared camera: nothing is registered and
				// this copy does not join any group.
				if (cameraID >= 0 && cameraID < 1023)
				{
					int sharedStartByte = 12 + cameraID * STRIDE;
					// find a free slot
					for (int i = 0; i < 128; i++)
					{
						int instance;
						shmemView.Read(sharedStartByte + 4 + 4 + 4 + i * 3 * 4, out instance);
						if (instance < 1)
						{
							cameraSlot = i;

							// Stored as instance + 1 so that a zero value keeps meaning an empty
							// slot.
							int storedInstance = instanceID + 1;
							// our instance is 1 plus the found instance
							shmemView.Write(sharedStartByte + 4 + 4 + 4 + i * 3 * 4, ref storedInstance);
							// write our pid and port
							shmemView.Write(sharedStartByte + 4 + 4 + 4 + i * 3 * 4 + 4, ref pid);
							shmemView.Write(sharedStartByte + 4 + 4 + 4 + i * 3 * 4 + 8, ref port);
							break;
						}
					}

					// All 128 slots are in use; the manager is marked failed and after that treats
					// itself as leader.
					if (cameraSlot == -1)
						failed = true;

					isLeader = false;
				}
				// The mutex is released before CheckLeader, which acquires it again itself.
				mutex.ReleaseMutex();
				// update leader
				if (cameraID >= 0 && cameraID < 1023)
				{
					CheckLeader();
				}
			}
			else
			{
				failed = true;
				isLeader = true;
			}
		}
		catch (Exception e)
		{
			try { mutex.ReleaseMutex(); } catch (ApplicationException) { }
			failed = true;
			UnityEngine.Debug.LogError("Failed to set instance camera: " + e);
		}
	}

	public static bool IsInitialized()
	{
		return initialized && !failed;
	}

	public static int GetID()
	{
		if (failed || !initialized)
			return -1;
		return instanceID;
	}

	public static bool IsLeader()
	{
		// Falls back to leader whenever coordination is not working, so tracking data is still
		// handled locally.
		return isLeader || failed || !initialized;
	}

	public static EndPoint[] GetPorts()
	{
		return portList;
	}

	void Start()
	{
		Init();
	}

	void Update()
	{
		// every 2.5 seconds, see if leader changed
		if (Time.time - lastUpdate > 2.5f)
		{
			lastUpdate = Time.time;
			// Leadership is only rechecked for a real camera entry; 1023 means network tracking.
			if (cameraID >= 0 && cameraID < 1023)
				CheckLeader();
		}
	}

	void OnDestroy()
	{
		// Camera -1 removes this copy's slot so the remaining copies can take over leadership.
		SetCamera(-1); // calls checkLeader
	}
}
