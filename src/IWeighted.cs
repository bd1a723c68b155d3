/// <summary>
/// An item WeightUtil picks by weight among the least played.
/// </summary>
public interface IWeighted
{
    int ItemWeight();
    ushort ItemPlayCount();
}
