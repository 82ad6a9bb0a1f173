/*
 * Singleton holding the player state that is saved as JSON to a fixed storage path: the scene
 * stack, novel variables, save file and position, and the mute flag. Init reads the file over this
 * object if it exists, and otherwise sets fresh novel defaults. Save runs when the application
 * quits.
 */
using System.Collections.Generic;

using UnityEngine;

using Util;

using Scene;

[System.Serializable]
public class UserData : Util.SingletonMonoBehaviour<UserData> {
	
	public SceneBase		oScene;
	public List<string>		aScene;

	public DictionaryS		hNovelVal;
	public string			sNovelSaveText;
	public int				nNovelSavePos;

	public bool 			bMute;
	
	[System.NonSerialized]
	// パーツリストのセーブデータの保存先。メモリカードの場合適当に変更する。
	readonly string PATH_PARTS_STRAGE = "storage/CushionRoom01/userData.json";
	
	// Use this for initialization
	public void Init () {
		//最初のファイル読み込みの扱いが変わるので、確認するのほんと分かりにくい
		if( Load() ) {
			//既にファイルあるからそれで上書きされた
			if( bMute ) {
				AudioListener.volume = 0.0f;
			}
			// The scene stack read from the file is discarded, so each session starts with an
			// empty stack.
			aScene = new List<string>();
		}
		else {
			hNovelVal = new Util.DictionaryS();
			sNovelSaveText = string.Empty;
			nNovelSavePos = 0;
		}
	}

    /// <summary>
    /// アプリケーション終了時に呼ばれる
    /// </summary>
	public void OnApplicationQuit()
	{
		Save();
	}
    /// <summary>
    /// セーブ
    /// </summary>
    public void Save()
    {
        var userData = new Util.PermanentData(PATH_PARTS_STRAGE);
        userData.Write<UserData>(this);
    }
    
    public bool Load()
    {
        var userData = new Util.PermanentData(PATH_PARTS_STRAGE);
        
        if (!userData.IsExists())
        {
            return false;
        }
        
        userData.ReadOverwrite<UserData>(this);
        
        return true;
    }
    
    public bool IsExistsSaveData()
    {
        var userData = new Util.PermanentData(PATH_PARTS_STRAGE);
        
        return userData.IsExists();
    }
    
    public void DeleteSaveData()
    {
        var userData = new Util.PermanentData(PATH_PARTS_STRAGE);
		
		userData.Delete();
		
		// With the file gone, Init takes the no-file branch and resets the novel values; bMute and
		// the scene stack keep their current values.
		Init();
	}
}
