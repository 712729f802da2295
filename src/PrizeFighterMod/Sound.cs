/*
 * Synthesizes mono 22050 Hz clips in code, builds each one once on first use and caches it. Clips
 * are played at a world position through temporary AudioSource objects that destroy themselves
 * after the clip ends. All noise comes from one shared xorshift state, so each clip's noise
 * depends on which clips were built before it. Every public entry point swallows exceptions.
 */
using UnityEngine;

namespace PrizeFighterMod {
 internal static class Sound {
  private static uint _seed=2463534242u;
  /// <summary>
  /// Xorshift step; the low 16 bits are mapped to [-1, 1), so 0 gives -1 and 0xFFFF gives about
  /// 0.99997.
  /// </summary>
  private static float Noise(){_seed^=_seed<<13;_seed^=_seed>>17;_seed^=_seed<<5;return ((_seed&0xFFFFu)/32768f)-1f;}
  /// <summary>
  /// Samples w at t = i / 22050 seconds and clamps each sample to [-1, 1]; for example, 2.2 s gives
  /// 48510 samples.
  /// </summary>
  private static AudioClip Make(string name,float seconds,System.Func<float,float> w){int n=(int)(seconds*22050f);float[] s=new float[n];for(int i=0;i<n;i++)s[i]=Mathf.Clamp(w(i/22050f),-1f,1f);
   var c=AudioClip.Create(name,n,1,22050,false);c.SetData(new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<float>(s),0);c.hideFlags=HideFlags.DontUnloadUnusedAsset;return c;}
  private static AudioClip _bell,_crowd,_roar,_thud,_tick;

  /// <summary>A boxing bell: an inharmonic set of fading partials over a fast struck
  /// transient.</summary>
  private static AudioClip Bell(){
   if(_bell!=null)return _bell;float[] p={1180,2950,3420,4870,6120};float[] g={.55f,.28f,.2f,.12f,.07f};float[] d={1.6f,2.6f,3.2f,4.5f,6.0f};
   _bell=Make("PF_Bell",2.2f,t=>{float s=0;for(int i=0;i<p.Length;i++)s+=Mathf.Sin(2*Mathf.PI*p[i]*t)*g[i]*Mathf.Exp(-t*d[i]);
    s+=Noise()*.25f*Mathf.Exp(-t*60f);return s*.8f;});
   return _bell;}

  /// <summary>A six-second crowd bed: filtered noise under a slow swell, with a few wavering
  /// voices, faded at both ends.</summary>
  public static AudioClip CrowdLoop(){
   if(_crowd!=null)return _crowd;
   float lp1=0,lp2=0;
   // Two one-pole low-pass stages in series, with coefficients 0.18 and 0.35, darken the noise;
   // their state lives in the lambda and advances once per sample.
   _crowd=Make("PF_Crowd",6f,t=>{float n=Noise();lp1+=(n-lp1)*.18f;lp2+=(lp1-lp2)*.35f;
    float swell=.75f+.25f*Mathf.Sin(2*Mathf.PI*t/6f*2f)*Mathf.Sin(2*Mathf.PI*t/6f*3f);
    float voices=0;for(int i=0;i<6;i++){float f=180+60*i+30*Mathf.Sin(2*Mathf.PI*t*(.25f+.1f*i)*(1f/6f)*6f);voices+=Mathf.Sin(2*Mathf.PI*f*t+i)*(.5f+.5f*Mathf.Sin(2*Mathf.PI*t*(1+i*.33f)));}
    // Ramps in over the first 0.25 s and out over the last 0.25 s, so the envelope is 0 at both
    // ends of the loop; the 0.55 floor keeps the bed audible at the seam.
    float env=Mathf.Clamp01(t*4f)*Mathf.Clamp01((6f-t)*4f);
    return (lp2*1.6f*swell+voices*.012f)*(.55f+.45f*env);});
   return _crowd;}

  private static AudioClip Roar(){if(_roar!=null)return _roar;float lp=0;
   _roar=Make("PF_Roar",3.2f,t=>{lp+=(Noise()-lp)*.3f;float swell=Mathf.Clamp01(t*6f)*Mathf.Exp(-Mathf.Max(0,t-.6f)*1.2f);return lp*1.8f*swell;});
   return _roar;}
  private static AudioClip Thud(){if(_thud!=null)return _thud;
   _thud=Make("PF_Thud",.6f,t=>Mathf.Exp(-t*9f)*(Mathf.Sin(2*Mathf.PI*(70f-30f*t)*t)*.9f+Noise()*.35f*Mathf.Exp(-t*30f)));
   return _thud;}
  private static AudioClip Tick(){if(_tick!=null)return _tick;
   _tick=Make("PF_Tick",.18f,t=>Mathf.Exp(-t*40f)*(Mathf.Sin(2*Mathf.PI*160f*t)*.7f+Noise()*.3f));
   return _tick;}

  private static void Play(Vector3 p,AudioClip c,float v,float spatial,float pitch=1f){
   if(c==null)return;try{var go=new GameObject("PF_Sound"){transform={position=p}};var a=go.AddComponent<AudioSource>();
    a.spatialBlend=spatial;a.minDistance=3f;a.maxDistance=60f;a.volume=v*0.5f;a.pitch=pitch;
    // The object lives for the clip length divided by pitch, plus 0.3 s; pitch is floored at 0.3
    // only in that sum.
    a.PlayOneShot(c);Object.Destroy(go,c.length/Mathf.Max(.3f,pitch)+.3f);}catch{}
  }

  /// <summary>
  /// Each strike gets its own source started i * 0.32 s later, so times = 3 gives hits at 0, 0.32
  /// and 0.64 s.
  /// </summary>
  public static void Ring(Vector3 at,int times){try{var c=Bell();for(int i=0;i<times;i++){float d=i*.32f;
    var go=new GameObject("PF_BellHit"){transform={position=at}};var a=go.AddComponent<AudioSource>();
    a.clip=c;a.spatialBlend=.3f;a.minDistance=4f;a.maxDistance=70f;a.volume=.85f*0.5f;a.pitch=1f;
    a.PlayDelayed(d);Object.Destroy(go,d+c.length+.3f);}}catch{}}

  public static void Cheer(Vector3 at,float v=.8f){try{Play(at,Roar(),v,.2f,Random.Range(.92f,1.08f));}catch{}}
  public static void Canvas(Vector3 at){try{Play(at,Thud(),.9f,.8f,1f);}catch{}}
  public static void Count(Vector3 at){try{Play(at,Tick(),.8f,.7f,Random.Range(.97f,1.03f));}catch{}}
 }
}
