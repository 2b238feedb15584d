using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FocusBox.Data;

namespace FocusBox.ViewModel
{
    public static class DbReader
    {
        internal static async Task<List<DordaliaItem>> LoadProgressFromDB(this IFocusBoxDatabase database, System.DateTime dateFrom, System.DateTime dateTo)
        {
            var loadData = new List<Task>();
            List<Chunk> chunks = new List<Chunk>();
            IDictionary<string, Step> steps = new Dictionary<string, Step>();
            IDictionary<string, TodoItem> todoItems = new Dictionary<string, TodoItem>();
            // Each task writes only its own local, so the locals are read only after WhenAll
            // finishes; a fault in any load is rethrown there.
            loadData.Add(Task.Run(async () => chunks = await database.GetChunks(dateFrom, dateTo)));
            loadData.Add(Task.Run(async () => steps = await database.GetCompletedStepsAsync(dateFrom, dateTo)));
            loadData.Add(Task.Run(async () => todoItems = await database.GetAllTodoTasks()));
            await Task.WhenAll(loadData);
            loadData.Clear();
            var results = new List<DordaliaItem>();
            foreach (var chunk in chunks)
            {
                TodoItem todo = null;
                Step step = null;
                if (chunk.StepId != null)
                {
                    steps.TryGetValue(chunk.StepId, out step);
                }
                if (chunk.TodoItemId != null)
                {
                    todoItems.TryGetValue(chunk.TodoItemId, out todo);
                }
                results.Add(DordaliaItem.FromChunk(chunk, step, todo));
            }

            // Every completed step is added again as its own entry, even when a chunk already
            // refers to it.
            foreach (var step in steps)
            {
                results.Add(DordaliaItem.FromStep(step.Value));
            }
            return results.OrderByDescending(x => x.Time).ToList();
        }

        public static async Task<List<ContextModel>> CreateDefaultContext(this IFocusBoxDatabase database,
            DashboardModel dashboard)
        {
            var contextModel = ContextModel.CreateDefault(dashboard);
            await database.SaveContext(contextModel);
            return new List<ContextModel>() { contextModel };
        }

        public static async Task<List<ContextModel>> GetContexts(this IFocusBoxDatabase database,
            DashboardModel dashboard)
        {
            AppData.RegisterSessionEvent(callerMemberName: "GetContexts");
            var contexts = await database.GetAllContexts();
            if (contexts.Count == 0)
            {
                // An empty store yields null rather than an empty list.
                return null;
            }
            var result = new List<ContextModel>(contexts.Count);
            foreach (var dbContext in contexts)
            {
                result.Add(dashboard.GetContextModel(dbContext));
            }
            return result;
        }
    }
}
