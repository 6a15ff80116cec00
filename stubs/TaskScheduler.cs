// Stand-in for Microsoft.Win32.TaskScheduler, the Windows Task Scheduler: a host that isn't here
// (the served TaskScheduler package ends the process under Mono). Only the members that Program
// calls. Registered definitions are held for the life of the process; nothing runs a task here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Win32.TaskScheduler
{
	public enum TaskRunLevel
	{
		LUA,
		Highest
	}

	public class LogonTrigger
	{
	}

	public class ExecAction
	{
		public ExecAction(string path)
		{
			Path = path;
		}

		public string Path { get; }
	}

	public class TaskRegistrationInfo
	{
		public string Description { get; set; }
	}

	public class TaskPrincipal
	{
		public TaskRunLevel RunLevel { get; set; }
	}

	public class TaskSettings
	{
		public bool Enabled { get; set; } = true;

		public bool StartWhenAvailable { get; set; }

		public bool AllowDemandStart { get; set; }

		public bool StopIfGoingOnBatteries { get; set; }

		public bool DisallowStartOnRemoteAppSession { get; set; }

		public bool DisallowStartIfOnBatteries { get; set; }

		public TimeSpan ExecutionTimeLimit { get; set; }

		internal TaskSettings Copy()
		{
			return (TaskSettings)MemberwiseClone();
		}
	}

	public class TaskDefinition
	{
		public TaskRegistrationInfo RegistrationInfo { get; } = new TaskRegistrationInfo();

		public TaskPrincipal Principal { get; } = new TaskPrincipal();

		public List<object> Triggers { get; } = new List<object>();

		public List<object> Actions { get; } = new List<object>();

		public TaskSettings Settings { get; private set; } = new TaskSettings();

		/// <summary>
		/// A task's definition is a copy: changes to it count once they are registered.
		/// </summary>
		internal TaskDefinition Copy()
		{
			TaskDefinition copy = (TaskDefinition)MemberwiseClone();
			copy.Settings = Settings.Copy();
			return copy;
		}
	}

	public class Task
	{
		private readonly string name;

		internal Task(string name, TaskDefinition definition)
		{
			this.name = name;
			Definition = definition.Copy();
		}

		public TaskDefinition Definition { get; }

		public void RegisterChanges()
		{
			TaskService.Registered[name] = Definition.Copy();
		}

		public IEnumerable<Task> GetInstances()
		{
			return Enumerable.Empty<Task>();
		}

		public void Stop()
		{
		}
	}

	public class TaskFolder
	{
		public Task RegisterTaskDefinition(string name, TaskDefinition definition)
		{
			TaskService.Registered[name] = definition.Copy();
			return new Task(name, definition);
		}
	}

	public class TaskService : IDisposable
	{
		internal static readonly Dictionary<string, TaskDefinition> Registered = new Dictionary<string, TaskDefinition>();

		public TaskFolder RootFolder { get; } = new TaskFolder();

		/// <summary>
		/// Null when no task of that name is registered.
		/// </summary>
		public Task GetTask(string name)
		{
			TaskDefinition definition;
			return Registered.TryGetValue(name, out definition) ? new Task(name, definition) : null;
		}

		public TaskDefinition NewTask()
		{
			return new TaskDefinition();
		}

		public void Dispose()
		{
		}
	}
}
