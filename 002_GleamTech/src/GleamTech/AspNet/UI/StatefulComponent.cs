namespace GleamTech.AspNet.UI
{
    /// <summary>
    /// A component whose handler needs its state: the state is kept (ComponentStateManager) when
    /// the component is rendered, and its id is passed to the client object as "stateId", which
    /// sends it back with each handler request.
    /// </summary>
    public abstract class StatefulComponent<TState> : Component where TState : ComponentState, new()
    {
        public TState State { get; } = new TState();

        protected override void WriteProperties(PropertyWriter propertyWriter)
        {
            base.WriteProperties(propertyWriter);
            propertyWriter.Write("stateId", State.Id);
        }

        protected override Tag[] GetBodyTags()
        {
            var tags = base.GetBodyTags();
            ComponentStateManager.SetState(State);
            return tags;
        }
    }
}
