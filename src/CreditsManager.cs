using UnityEngine;


/// <summary>
/// This class acts as a storage for crediting people who have contributed to
/// the project. It is used to populate the credit popup with all the names.
/// </summary>
public class CreditsManager : MonoBehaviour, IDataLoadable
{
    public CreditsDatabase Credits
    {
        get { return m_credits; }
    }

    private CreditsDatabase m_credits;

    public void LoadData(IDataLoader loader)
    {
        loader.Load<CreditsDatabase>("Data/CreditsDatabase", ref m_credits);
    }

    /// <summary>
    /// Update anything that is time-related. This should be called once per frame from the object which is observing the time-related object. 
    /// If there are numerous instances of time-related objects, consider using an ObservableManager<T>.
    /// </summary>
    public void UpdateTime(double deltaTime)
    {
    }

    /// <summary>
    /// Adds time to this object. Used when the game restarts or comes back from the background.
    /// This function should be optimized further if possible.
    /// </summary>
    /// <param name="deltaTime"></param>
    public void AddTime(double deltaTime)
	{
	}
}
