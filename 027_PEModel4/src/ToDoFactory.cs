namespace PEModel4
{
    /// <summary>
    /// Factory клас за обекти от тип ToDoModel.
    /// </summary>
    public static class ToDoFactory
    {
        /// <summary>
        /// Създаване на празен обект от тип ToDoModel.
        /// </summary>
        public static ToDoModel CreateToDoModel()
        {
            return new ToDoModel();
        }
    }
}
