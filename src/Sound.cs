/*
 * Plays sound effects and one background track from a fixed table. Init must run before any
 * playback: it loads each clip, gives it its own AudioSource on this object, and indexes it by
 * both id and resource path, so either can be passed to the play methods. oBGM holds the current
 * background entry. The BGM methods stop it before starting another, and put each source's volume
 * back after a fade.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Sound : Util.SingletonMonoBehaviour<Sound> {
    
	private SoundFile[] aoSF;
	private Hashtable hSF;

	public class SoundFile {
		public string		id;
		public string		path;
		public float		vol;
		public bool			loop;

		public AudioSource 	oAS;
		public AudioClip 	oAC;

		// コンストラクタ
		public SoundFile(string i, string p, float v, bool l) {
			// メンバに代入
			id		= i;
			path	= p;
			vol		= v;
			loop	= l;
		}
	}
	
	public void Init() {		
		aoSF = new SoundFile[] {
			new SoundFile("se001",	
				"sound/se/b1-023_menu-ok_01",
				0.1f, false),
			new SoundFile("se002",	
				"sound/se/b1-024_menu-cancel_01",
				0.1f, false),
			new SoundFile("se003",	
				"sound/se/04010",
				0.1f, false),
			new SoundFile("bgm001",	
				"sound/bgm/say-goodbye-to-new-york-city-sunset",
				0.05f, true),
		};
		
		hSF = new Hashtable();
		foreach(SoundFile oItem in aoSF) {
			oItem.oAC = Resources.Load<AudioClip>(oItem.path);
			oItem.oAS = gameObject.AddComponent<AudioSource>();
			oItem.oAS.clip = oItem.oAC;
			oItem.oAS.volume = oItem.vol;
			oItem.oAS.loop = oItem.loop;
			
			// Hashtable.Add throws on a duplicate key, so every id and path in the table must be
			// distinct from all the others.
			hSF.Add(oItem.id, oItem);
			hSF.Add(oItem.path, oItem);
		}
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void Play(string sId) {
		// A missing key returns null from the Hashtable, so unknown names are ignored.
		SoundFile oItem = (SoundFile) hSF[sId];
		if(null != oItem) {
			oItem.oAS.Play();
		}
	}

	private SoundFile oBGM = null;
	// 今BGMを鳴らしてるならその情報を返す
	public string GetBGM() {
		if(null != oBGM) {
			return oBGM.id;
		}
		return null;
	
	}
	
	/// <summary>
	/// Asking for the track that is already playing does nothing, so it is not restarted.
	/// </summary>
	public void PlayBGM(string sId) {
		if( null != oBGM ) {
			if( oBGM.id == sId ) {
				//おなじね、はい
				return;
			}
		}
		StopBGM();
		SoundFile oItem = (SoundFile) hSF[sId];
		if(null != oItem) {
			oItem.oAS.Play();
			oBGM = oItem;
		}
	}

	public void StopBGM() {
		if( null != oBGM ) {
			// Puts the volume back to the table value, undoing any earlier fade, before stopping.
			oBGM.oAS.DOFade( oBGM.vol, 0.0f );
			oBGM.oAS.Stop();
			oBGM = null;
		}
		
	}

	public void PlayBGMFadein(string sId, float fFadeTime, Util.Delegate.NoArg cb = null) {
		if( null != oBGM ) {
			if( oBGM.id == sId ) {
				//おなじね、はい

				if( null != cb ) cb();
				return;
			}
		}
		StopBGM();
		SoundFile oItem = (SoundFile) hSF[sId];
		if(null != oItem) {
			oBGM = oItem;
			// The track starts from silence and rises to the table volume over fFadeTime. cb runs
			// when the fade ends, at once when the track is already current, and also when the id
			// is unknown.
			oBGM.oAS.DOFade( 0.0f, 0.0f );
			oBGM.oAS.Play();
			oBGM.oAS.DOFade( oBGM.vol , fFadeTime).OnComplete(()=>{
				if( null != cb ) cb();
			});
		}
		else {
			if( null != cb ) cb();
		}
	}

	public void StopBGMFadeout(float fFadeTime, Util.Delegate.NoArg cb = null) {
		if( null != oBGM ) {
			// oBGM stays set until the fade finishes, so GetBGM still reports the fading track
			// during the fade. The end stops the track that faded, and clears oBGM only if no
			// other track has started since.
			SoundFile oItem = oBGM;
			oItem.oAS.DOFade( 0.0f, fFadeTime ).OnComplete(()=>{
				oItem.oAS.DOFade( oItem.vol, 0.0f );
				oItem.oAS.Stop();
				if( oBGM == oItem ) oBGM = null;
				if( null != cb ) cb();
			});
		}
		else {
			if( null != cb ) cb();
		}
		
	}
}
