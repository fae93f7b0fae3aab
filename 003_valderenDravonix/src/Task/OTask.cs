/*
 * Runs background tasks on the thread pool, one queued task at a time. TaskAgent.Add appends a
 * task to a FIFO list and starts it only when it is at the head. OTask.RunTask executes Run, marks
 * the task finished and calls FinishTask, which removes the finished head, starts the next task
 * and invokes the UI dispatcher outside its lock. TaskAgent.DirectRun starts a task at once
 * without queueing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace valderen.Dravonix.Task
{
    public class OTask 
    {
        public delegate void FinishHandler(OTask task);
        /// <summary>
        /// Static and shared by every task and subclass, including OClient for its own fields, so
        /// holding it anywhere blocks status reads in every task.
        /// </summary>
        protected static readonly object _accessKey = new Object();
        protected bool m_bAutoRelease;

        private OTaskStatus m_status;


        public string Name { get; set; }

        public OTaskStatus Status
        {
            get
            {
                lock (_accessKey)
                {
                    return m_status;
                }
            }
            set
            {
                lock (_accessKey)
                {
                    m_status = value;
                }
            }
        }

        /// <summary>
        /// Set by TaskAgent.DirectRun; FinishTask never removes such a task from the queue head.
        /// </summary>
        public bool DirectRun { get; set; }
		
        public OTask()
        {
            Name = string.Empty;
            m_bAutoRelease = true;
            TaskFinalize = null;
        }

        /// <summary>
        /// The argument is unused. RunTask marks the task Finish before calling FinishTask so the
        /// agent can remove it and start the next one. FinishTask may hand this task to the UI
        /// dispatcher before Notify runs.
        /// </summary>
        public void RunTask(Object dummy)
        {
            // Every thread of thread pool need self-connect
            LanguagePack.LangManager.Instance.ReconnectWithThread();

            Run();
            Status = OTaskStatus.Finish;
            TaskAgent.Instance.FinishTask();

            if (TaskNotify != null)
            {
                Notify();
            }

            if (m_bAutoRelease)
            {
                Release();
                // TaskFinalize() main goal is to release the binding to the outside.
                TaskFinalize = null;
                TaskNotify = null;
                TaskProgress = null;
            }
        }

        // Main routine
        protected virtual void Run()
        { 
        }

        protected virtual void Release()
        {
        }

        protected virtual void Notify()
        {
        }

        protected virtual void Progress()
        {
        }
        
        // Call back interface
        public FinishHandler TaskFinalize
        {
            get
            {
                lock (_accessKey)
                {
                    return m_taskFinialize;
                }
            }
            set
            {
                lock (_accessKey)
                {
                    m_taskFinialize = value;
                }
            }
        }

        public FinishHandler TaskNotify
        {
            get
            {
                lock (_accessKey)
                {
                    return m_taskNotify;
                }
            }
            set
            {
                lock (_accessKey)
                {
                    m_taskNotify = value;
                }
            }
        }

        public FinishHandler TaskProgress
        {
            get
            {
                lock (_accessKey)
                {
                    return m_taskProgress;
                }
            }
            set
            {
                lock (_accessKey)
                {
                    m_taskProgress = value;
                }
            }
        }

        public bool IsBusy()
        {
            bool bRet = false;

            OTaskStatus taskStatus = Status;

            if (taskStatus == OTaskStatus.Queue || taskStatus == OTaskStatus.Running)
            {
                bRet = true;
            }

            return bRet;
        }


        private FinishHandler m_taskFinialize;
        private FinishHandler m_taskNotify;
        private FinishHandler m_taskProgress;
    }

    public class TaskAgent
    {
        public delegate void FinishDispatcher(OTask task);

        private static TaskAgent instance = null;
        private static readonly object _accessKey = new Object();
        private FunctionScope m_scope;
        /// <summary>
        /// The head is the running task and stays in the list until FinishTask removes it.
        /// </summary>
        private LinkedList<OTask> m_vAllTask = new LinkedList<OTask>();

        private TaskAgent()
        { 
            
        }

        // Singleton object
        public static TaskAgent Instance
        {
            get
            {
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new TaskAgent();
                    }
                    return instance;
                }
            }
        }

        public FinishDispatcher ResponseUI { get; set; }

        /// <summary>
        /// Initial data
        /// </summary>
        public void InitialData(FunctionScope source)
        {
            lock (_accessKey)
            {
                m_scope = source;
            }
        }

        // ThreadPool queue task
        public void Add(OTask task)
        {
            // A task already queued or running is not added twice. A new task starts only if it
            // becomes the head; for example, adding B while A runs leaves B Queued.
            lock (_accessKey)
            {
                if (task.Status == OTaskStatus.Running || task.Status == OTaskStatus.Queue)
                {
                    return;
                }

                task.Status = OTaskStatus.Queue;
                m_vAllTask.AddLast(task);
                AddCheck();
            }
        }

        /// <summary>
        /// Called with the lock held; a head that is already running is not started again.
        /// </summary>
        private void AddCheck()
        {
            if (m_vAllTask.Count <= 0)
            { 
                return;
            }

            OTask task = m_vAllTask.First.Value;

            if (task.Status == OTaskStatus.Queue)
            {
                StartTask(task);
            }
        }

        /// <summary>
        /// Running is set before queueing so Add sees the task as busy even before a pool thread
        /// picks it up.
        /// </summary>
        private void StartTask(OTask task)
        {
            task.Status = OTaskStatus.Running;
            ThreadPool.QueueUserWorkItem(new WaitCallback(task.RunTask));
        }

        public void DirectRun(OTask task)
        {
            task.DirectRun = true;
            StartTask(task);
        }

        /// <summary>
        /// Every task's RunTask calls this, but it acts only when the head is finished and not
        /// direct-run. For example, with queue [A, B], A's finish removes A, starts B, and passes A
        /// to ResponseUI if A has a TaskFinalize callback.
        /// </summary>
        public void FinishTask()
        {
            OTask invokeTask = null;

            lock (_accessKey)
            {
                if (m_vAllTask.Count <= 0)
                {
                    return;
                }

                OTask task = m_vAllTask.First.Value;

                if (task.Status == OTaskStatus.Finish && !task.DirectRun)
                {
                    if (ResponseUI != null && task.TaskFinalize != null)
                    {
                        invokeTask = task;
                    }

                    m_vAllTask.RemoveFirst();

                    // Start waiting task
                    LinkedListNode<OTask> next = m_vAllTask.First;

                    if (next != null)
                    {
                        StartTask(next.Value);
                    }
                }
            }

            // Use out of lock, avoid deadlock
            if (invokeTask != null)
            {
                ResponseUI(invokeTask);
            }
        }
    }
}
