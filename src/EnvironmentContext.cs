/// <summary>
/// What the rooms of the shown location share: how many units a purchase button buys.
/// </summary>
public class EnvironmentContext
{
    private int m_multiBuyValue = 1;

    public event System.Action OnMultiBuyValueChanged;

    public int MultiBuyValue
    {
        get { return m_multiBuyValue; }
        set
        {
            m_multiBuyValue = value;
            if (OnMultiBuyValueChanged != null)
            {
                OnMultiBuyValueChanged();
            }
        }
    }
}
