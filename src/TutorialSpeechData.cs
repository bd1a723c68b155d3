/// <summary>
/// One line of tutorial speech: the localisation key of its text, the character who says it and
/// the face they show.
/// </summary>
public class TutorialSpeechData
{
	public string ID;
	public string Character;
	public string Face;

	public TutorialSpeechData(string id, string character, string face)
	{
		ID = id;
		Character = character;
		Face = face;
	}
}
