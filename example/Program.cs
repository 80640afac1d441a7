/*
 * Resolves the mapping configuration from ServiceProvider, which registers this assembly's
 * [Service] classes because of the ServiceContainer attribute. It then creates the mapped list and
 * its Hours column on the in-memory SharePoint before the repository touches it. Next,
 * TaskRepository saves one TaskItem per argument, and the read-back items are put in the cache and
 * fetched again. Finally the first task is changed and saved and the last is deleted, with Print
 * showing the items after each step. Main returns 1 with usage text when no argument is given,
 * else 0.
 */
using System;
using System.Collections.Generic;
using Extreme.SPFramework.Cache;
using Extreme.SPFramework.Configuration;
using Extreme.SPFramework.DependencyInjection;
using Extreme.SPFramework.DomainModel;
using Microsoft.SharePoint;

[assembly: ServiceContainer(2)]

namespace Extreme.SPFramework.Example
{
    public class TaskItem : EntityBase
    {
        public string Title { get; set; }

        public double Hours { get; set; }
    }

    [Service]
    public class TaskConfiguration : AppConfigBase<AppConfigurationSection>
    {
        public override string ProviderSectionName
        {
            get { return "taskMappings"; }
        }
    }

    /// <summary>
    /// Adds nothing: TaskItem is read and written by the base class through the mapping configured
    /// for it.
    /// </summary>
    public class TaskRepository : SharepointRepositoryBase<TaskItem>
    {
    }

    /// <summary>
    /// Saves a task for each argument in the list that App.config maps, then updates one and deletes one.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Extreme.SPFramework.Example.exe TASK-TITLE [TASK-TITLE ...]");
                return 1;
            }

            IMappingConfiguration configuration = ServiceProvider.GetInstance<IMappingConfiguration>();
            EntityMapping mapping = configuration.GetEntityMapping<TaskItem>();
            // On the SharePoint stand-in an administrator's work: the mapped list and its column
            using (var site = new SPSite(mapping.SiteUrl))
            {
                SPWeb web = site.OpenWeb();
                // The new list's ID is used at once to add the Hours column; the Title column
                // comes with the list.
                Guid listId = web.Lists.Add(mapping.SharepointListName, "Tasks", SPListTemplateType.GenericList);
                web.Lists[listId].Fields.Add("Hours", SPFieldType.Number, false);
            }

            var repository = new TaskRepository();
            // Hours is the argument's position plus one, so the arguments "a b c" save tasks a, b
            // and c with 1, 2 and 3 hours.
            for (int i = 0; i < args.Length; i++)
                repository.SaveItem(new TaskItem { Title = args[i], Hours = i + 1 });

            ICache cache = ServiceProvider.GetInstance<ICache>();
            cache.Save("tasks", repository.GetAllItems(), configuration.GetDefaultCacheTimespan());
            var tasks = (List<TaskItem>)cache.Get("tasks");
            Print("Saved", tasks);

            // With a single argument this task is also the last one, so it is updated and then
            // deleted.
            TaskItem first = tasks[0];
            first.Title += " (updated)";
            first.Hours += 0.5;
            repository.SaveItem(first);
            Print("Updated", new List<TaskItem> { repository.GetItem(first.ListId.Value) });

            repository.DeleteItem(tasks[tasks.Count - 1].UniqueId.Value);
            Print("Remaining", repository.GetAllItems());
            return 0;
        }

        private static void Print(string heading, List<TaskItem> tasks)
        {
            Console.WriteLine(heading + ":");
            // ListId is an int?, so a task without one prints "#" with nothing after it.
            foreach (TaskItem task in tasks)
                Console.WriteLine("  #{0} {1} ({2} h)", task.ListId, task.Title, task.Hours);
        }
    }
}
