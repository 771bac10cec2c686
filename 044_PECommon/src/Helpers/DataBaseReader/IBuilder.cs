namespace PECommon.Helpers.DataBaseReader
{
    public interface IBuilder<T, I>
    {
        bool CanBuildModel(I source);

        T BuildModel(I source);
    }
}
