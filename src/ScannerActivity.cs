/*
 * Wraps a Honeywell DecodeManager in an Android activity base class, so that a key press starts a
 * barcode decode and the result comes back as a ScanResult with a sound cue. OnCreate loads the
 * four cue sounds and sets the default timeout. OnResume builds a fresh decode manager and OnPause
 * releases it, so the manager exists only while the activity is in the foreground. Key down on
 * Enter, or on the key whose scan code equals SCANKEY, calls DoScan once per press, guarded by the
 * mbKeyDown latch; key up re-arms the latch and cancels the decode. The manager reports back
 * through a Handler, whose messages become calls to the overridable ScanComplete and ScanFailed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Runtime;
using Com.Honeywell.Decodemanager;
using Com.Honeywell.Decodemanager.Symbologyconfig;
using Com.Honeywell.Decodemanager.Barcode;

namespace Logistik
{
    /// <summary>
    /// Carries one decoded barcode to ScanComplete; the decode handler fills Barcode and Symbology.
    /// </summary>
    public class ScanResult
    {
        public String Barcode { get; set; }
        public Symbology Symbology { get; set; }
        public String CheckCharacter { get; set; }
    }

    public class ScannerActivity : Activity
    {

        /// <summary>
        /// A key reported as Keycode.Unknown starts or cancels a scan only when its
        /// KeyEvent.ScanCode equals this value.
        /// </summary>
        private int SCANKEY = 148;
        private int LEFTSCANNERKEY = 87;
        private int RIGHTSCANNERKEY = 88;
        /// <summary>
        /// Message.What values the decode manager's handler switches on; any other value falls
        /// through the switch and is ignored.
        /// </summary>
        private const int DecodeSuccessMessage = 4096;
        private const int DecodeFailedMessage = 4097;
        private const int SymbologyConfigMessage = 4098;
        DecodeManager dm;
        public bool isscanning;
        bool scnrenabled;
        /// <summary>
        /// Lets one press start at most one decode: it is cleared when a scan starts and set again
        /// on key up, so auto-repeated key-down events while the key is held don't call DoScan
        /// again.
        /// </summary>
        bool mbKeyDown = true;
        SoundPool sndpool;
        AudioManager audiomgr;
        Dictionary<ScanSound, int> sndsmap;
        /// <summary>
        /// Passed to DoDecode on every scan; OnCreate sets it to 5000, and a derived activity can
        /// change it after base.OnCreate.
        /// </summary>
        public int ScanTimeout{
            get;set;
        }
        public ScannerLib ScannerLibrary{
            get; set;
        }
        public bool ScannerEnabled{
            get{
                return scnrenabled;
            }
        }
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Up to 8 sounds can play at once on the music stream; InitSounds must run after this
            // because it loads into this pool.
            sndpool = new SoundPool(8, Stream.Music, 0);
            sndsmap = new Dictionary<ScanSound, int>();
            audiomgr = (AudioManager)GetSystemService(Context.AudioService);
            InitSounds();
            ScannerLibrary = ScannerLib.Honeywell;
            ScanTimeout = 5000;
        }
        protected override void OnResume()
        {
            base.OnResume();
            // Any manager left from before is released first, so InitScanner, which builds a
            // manager only when dm is null, always creates a new one with a fresh handler.
            if(dm != null){
                try{
                    dm.Release();
                    dm = null;
                }catch(Exception x){
                    throw x;
                }
            }
            InitScanner();
        }
        protected override void OnPause()
        {
            base.OnPause();
            ShutdownScanner();
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            switch(keyCode){
                case Keycode.Enter:
                    try{
                        if (mbKeyDown){
                            DoScan();
                            mbKeyDown = false;
                        }
                    }catch(Exception s){
                        Toast.MakeText(this, s.Message, ToastLength.Short).Show();
                        throw;
                    }
                    break;
                case Keycode.Unknown:
                    try{
                        // The latch is cleared only after DoScan returns, so if DoScan throws, the
                        // latch stays armed for the next press.
                        if(e.ScanCode == SCANKEY && mbKeyDown){
                            DoScan();
                            mbKeyDown = false;
                           
                        }
                    }catch(Exception x){
                        Toast.MakeText(this, x.Message, ToastLength.Short).Show();
                        throw;
                    }
                    break;
            }
            // Both cases still fall through to the base call, so the key is not reported as
            // consumed here.
            return base.OnKeyDown(keyCode, e);
        }
        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            switch(keyCode){
                // For Enter the cancel is deferred, so a decode started by Enter keeps running for
                // up to 3 seconds after release; the scan key cancels at once on release.
                case Keycode.Enter:
                    try{
                        // this is supposed to alleviate the number of decodes per scan
                        new Handler(Looper.MainLooper).PostDelayed(() => {
                            // The latch is re-armed only after the delay, so an Enter press
                            // during that time cannot start another decode.
                            mbKeyDown = true;
                            CancelScan();
                        }, 3000);
                    }catch(Exception s){
                        Toast.MakeText(this, s.Message, ToastLength.Short).Show();
                        throw;
                    }
                break;
                case Keycode.Unknown:
                    try{
                        // Releasing the scan key stops any running decode at once; CancelScan does
                        // nothing if the manager has already been released.
                        if(e.ScanCode == SCANKEY){
                            mbKeyDown = true;
                            CancelScan();
                        }
                    }catch(Exception x){
                        Toast.MakeText(this, x.Message, ToastLength.Short).Show();
                        throw;
                    }
                break;
            }
            return base.OnKeyUp(keyCode, e);
        }
        public void InitScanner()
        {
            try
            {
                if (dm == null)
                {
                
                    // The Handler binds to the calling thread's looper, which is the UI thread
                    // when called from OnResume, so ScanComplete and ScanFailed then run on the UI
                    // thread.
                    dm = new DecodeManager(this, new Handler(delegate (Message msg)
                    {
                        switch (msg.What)
                        {
                            case DecodeFailedMessage:
                                ScanFailed();
                                break;
                            case DecodeSuccessMessage:
                                // msg.Obj is a Java object, so JavaCast is needed to reach
                                // DecodeResult rather than a plain C# cast.
                                DecodeResult dr = msg.Obj.JavaCast<DecodeResult>();
                                ScanResult sr = new ScanResult();
                                sr.Barcode = dr.BarcodeData;
                                sr.Symbology = Symbology.Unknown;
                                // Maps the decoder's numeric code id to a Symbology: for example,
                                // CodeId 115 becomes QRCode, while an id not listed, such as 99,
                                // stays Unknown.
                                switch(dr.CodeId){
                                    case 100:
                                        sr.Symbology = Symbology.EAN13;
                                        break;
                                    case 73:
                                        sr.Symbology = Symbology.GS1128;
                                        break;
                                    case 98:
                                        sr.Symbology = Symbology.Cod39;
                                        break;
                                    case 115:
                                        sr.Symbology = Symbology.QRCode;
                                        break;
                                    default:
                                        sr.Symbology = Symbology.Unknown;
                                        break;
                                }
                                ScanComplete(sr);
                                break;
                            case SymbologyConfigMessage:
                                try
                                {
                                    // Enables EAN-13 with its check digit transmitted, and QR
                                    // Code, and applies both as one SymbologyConfigs set; a
                                    // failure is only shown as a long toast and the handler
                                    // carries on.
                                    SymbologyConfigCodeEan13 CodeEAN13_config = new SymbologyConfigCodeEan13();
                                    CodeEAN13_config.EnableCheckTransmit(true);
                                    CodeEAN13_config.EnableSymbology(true);
                                    SymbologyConfigs symconfigs = new SymbologyConfigs();
                                    symconfigs.AddSymbologyConfig(CodeEAN13_config);
                                    SymbologyConfigCodeQRCode codeQR_config = new SymbologyConfigCodeQRCode();
                                    codeQR_config.EnableSymbology(true);
                                    symconfigs.AddSymbologyConfig(codeQR_config);
                                    dm.SetSymbologyConfigs(symconfigs);
                                }
                                catch (Exception x)
                                {
                                    Toast.MakeText(this, x.ToString() + x.Message, ToastLength.Long).Show();
                                }

                                break;
                        }
                    }));

                }

                // These run even when an existing manager was kept, so IsScanning reads false
                // after every initialisation.
                scnrenabled = true;
                isscanning = false;
            }
            catch (Exception x)
            {
                throw;
            }

        }
        public void InitSounds()
        {
            try
            {
                // Clearing first lets InitSounds run again without Add throwing on duplicate keys;
                // each Load returns a pool sound id, stored under its cue.
                sndsmap.Clear();
                sndsmap.Add(ScanSound.Disabled, sndpool.Load(this, Resource.Drawable.beep, 1));
                sndsmap.Add(ScanSound.Start, sndpool.Load(this, Resource.Drawable.beep_start, 1));
                sndsmap.Add(ScanSound.Complete, sndpool.Load(this, Resource.Drawable.beep_success, 1));
                sndsmap.Add(ScanSound.Failed, sndpool.Load(this, Resource.Drawable.beep_failed, 1));

            }
            catch (Exception x)
            {
                throw;
            }
        }
        public void PlaySound(ScanSound snd)
        {
            try
            {
                // Scales playback to the music stream's current level: level 6 of a maximum 15
                // gives 0.4 on both channels. Both values are floats, so the division is not an
                // integer division.
                float volume = audiomgr.GetStreamVolume(Stream.Music);
                float maxvolume = audiomgr.GetStreamMaxVolume(Stream.Music);
                volume = volume / maxvolume;
                // Plays once (loop 0) at normal rate 1 with priority 1; a ScanSound that
                // InitSounds did not load makes the dictionary lookup throw KeyNotFoundException.
                sndpool.Play(sndsmap[snd], volume, volume, 1, 0, 1);
            }
            catch (Exception x)
            {
                throw;
            }
        }
        public void ShutdownScanner()
        {
            try
            {
                // A manager is released only if present, and scnrenabled is cleared only in that
                // case, so repeated calls do nothing.
                if (dm != null)
                {
                    dm.Release();
                    dm = null;
                    scnrenabled = false;
                }
            }
            catch (Exception x)
            {
                throw;
            }
        }
        public void DoScan()
        {
            try
            {
                // The start cue plays only if DoDecode returns without throwing; if it throws, for
                // example with dm null after OnPause, the message is toasted and the exception
                // goes on to the key handler.
                dm.DoDecode(ScanTimeout);
                PlaySound(ScanSound.Start);
            }
            catch (Exception x)
            {
                Toast.MakeText(this, x.Message, ToastLength.Long).Show();
                throw;
            }
        }
        public void CancelScan()
        {
            try
            {
                if (dm != null)
                {
                    dm.CancelDecode();
                }
            }
            catch (Exception x)
            {
                throw;
            }
        }
        /// <summary>
        /// Called for each successful decode; a derived activity overrides it to use sr, and
        /// calling the base keeps the success cue.
        /// </summary>
        public virtual void ScanComplete(ScanResult sr)
        {
            try
            {
                PlaySound(ScanSound.Complete);
            }
            catch (Exception x)
            {
                throw;
            }
        }
        /// <summary>
        /// Called for DecodeFailedMessage; an override that skips the base call drops the failure
        /// cue.
        /// </summary>
        public virtual void ScanFailed()
        {
            try
            {
                PlaySound(ScanSound.Failed);
            }
            catch (Exception x)
            {
                Toast.MakeText(this, x.Message, ToastLength.Long).Show();
                throw;
            }
        }
        /// <summary>
        /// Reads the isscanning field, which InitScanner resets to false.
        /// </summary>
        public bool IsScanning
        {
            get
            {
                return isscanning;
            }
        }
    }
}
