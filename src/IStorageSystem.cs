using PrefsModels;

// Where the save models live: local files (PCStorageSystem), PlayerPrefs (PCPrefsStorageSystem), and the
// platform's remote storage for the data that has a cloud copy.
public interface IStorageSystem
{
	// the storage name of a model
	string EncodeName(string name);

	// fills the model from its saved data; resets it when the data is unreadable
	void Read(BasePrefsModel model);

	void Save(string modelName, string data);

	// writes what Save queued
	void FlushSave();

	bool IsRemoteSupported();

	void ReadFromRemoteStorage(string modelName, out byte[] data);

	// true when the remote copy is newer than the local one
	bool NeedUpdateRemote(BasePrefsModel model, string remoteName);

	void WriteToRemoteStorage(string modelName, byte[] data);

	// true when a failed read must not clear the player's profile
	bool SkipClearProfileOnReadError();
}
