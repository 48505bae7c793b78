namespace MibeNo.Utility
{
    //TObj - types of object to track, TId - type of inique Ids to track OBJ objects
    public interface IIdProvider<TObj, TId>
    {
        /// <summary>
        /// These two are inverse lookups between objects and ids.
        /// </summary>
        public TObj GetObjectFromID(TId id);

        public TId GetObjectID(TObj obj);
    }
}
