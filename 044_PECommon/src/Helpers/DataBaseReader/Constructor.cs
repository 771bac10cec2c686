namespace PECommon.Helpers.DataBaseReader
{
    /// <summary>
    /// Builds a model through a builder; default(T) when the builder can't build from the source.
    /// </summary>
    public class Constructor<T, I>
    {
        public T Construct(IBuilder<T, I> builder, I source)
        {
            if (!builder.CanBuildModel(source))
                return default(T);

            return builder.BuildModel(source);
        }
    }
}
