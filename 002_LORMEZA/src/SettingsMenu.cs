/*
 * Loads saved volume, camera shake and input-glyph preferences from PlayerPrefs into the controls,
 * applies each one, and saves later changes. Init must run first. Its initialized flag stops the
 * volume and shake setters from rewriting PlayerPrefs while loaded values are applied. Forced
 * glyphs lock the input icons to a chosen device; otherwise the icons follow the current input
 * device.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using TMPro;
using MoreMountains.Feedbacks;
using CartoonFX;

public class SettingsMenu : SubMenu
{
    public AudioMixer audioMixer;
    public Slider sfxSlider;
    public Slider musicSlider;
    public Slider uiSlider;
    public Slider cameraShake;
    public Toggle forceGlyphs;
    public TMP_Dropdown glyphOption;
    bool initialized;

    public void Init()
    {
        musicSlider.value = PlayerPrefs.GetFloat("MusicVolume", 1);
        sfxSlider.value = PlayerPrefs.GetFloat("SfxVolume", 1);
        uiSlider.value = PlayerPrefs.GetFloat("UiVolume", 1);
        cameraShake.value = PlayerPrefs.GetFloat("camShake", 1);
        forceGlyphs.isOn = PlayerPrefs.GetInt("forceGlyphs",0) == 1;
        glyphOption.value = PlayerPrefs.GetInt("glyphOption", 1);
        SetSFXVolume();
        SetMusicVolume();
        SetUIVolume();
        SetCameraShake();
        ForceGlyphsChange();
        GlyphOptionChange();
        initialized = true;
    }

    public void SetSFXVolume()
    {
        // Converts the linear slider value to decibels: 1 gives 0 dB, 0.5 about -6 dB and 0.1
        // gives -20 dB. A value of 0 gives negative infinity.
        audioMixer.SetFloat("SfxVolume", Mathf.Log10(sfxSlider.value) * 20);
        if (initialized)
            PlayerPrefs.SetFloat("SfxVolume", sfxSlider.value);
    }
    public void SetMusicVolume()
    {
        var value = Mathf.Log10(musicSlider.value) * 20;
        // The music level is also stored on GameManager as defaultMusicVolume.
        LORMEZA.GameManager.instance.defaultMusicVolume = value;
        audioMixer.SetFloat("MusicVolume", value);
        if (initialized)
            PlayerPrefs.SetFloat("MusicVolume", musicSlider.value);
    }
    public void SetUIVolume()
    {
        audioMixer.SetFloat("UiVolume", Mathf.Log10(uiSlider.value) * 20);
        if (initialized)
            PlayerPrefs.SetFloat("UiVolume", uiSlider.value);
    }
    public void SetCameraShake()
    {
        // One slider scales both the CartoonFX global shake multiplier and the impulse listener's
        // gain.
        CFXR_Effect.GLOBAL_CAMERA_SHAKE_MULTIPLIER = cameraShake.value;
        LORMEZA.GameManager.instance.impulseListener.m_Gain = cameraShake.value;
        if (initialized)
            PlayerPrefs.SetFloat("camShake", cameraShake.value);
    }
    public void ForceGlyphsChange()
    {
        glyphOption.gameObject.SetActive(forceGlyphs.isOn);
        if(forceGlyphs.isOn)
        {
            GlyphOptionChange();
            InputIcons.InputIconsManagerSO.StopUpdatingIconsBehaviour();
        }
        else
        {
            InputIcons.InputIconsManagerSO.StartUpdatingIconsBehaviour();
            InputIcons.InputIconsManagerSO.SetDeviceAndRefreshDisplayedIcons(InputIcons.InputIconsManagerSO.GetCurrentInputDevice());
        }
        PlayerPrefs.SetInt("forceGlyphs", forceGlyphs.isOn ? 1 : 0);
    }
    public void GlyphOptionChange()
    {
        if (forceGlyphs.isOn)
        {
            // Casts the dropdown index straight to the device enum, so the dropdown entries must
            // follow the enum's order.
            var choice = (InputIcons.InputIconSetConfiguratorSO.InputIconsDevice)glyphOption.value;
            InputIcons.InputIconsManagerSO.SetDeviceAndRefreshDisplayedIcons(choice);
            foreach (var item in ButtonMap.maps)
            {
                // Each ButtonMap is told whether the forced device is the keyboard.
                item.UpdateKeyboardState(choice == InputIcons.InputIconSetConfiguratorSO.InputIconsDevice.KEYBOARD);
            }
            PlayerPrefs.SetInt("glyphOption", glyphOption.value);
        }
    }
}
