using Photon.Pun;
using UnityEngine;

/// <summary>
/// Вогонь, що може вмикатися і вимикатися при взаємодії з ним
/// </summary>
public class Fire : MonoBehaviour, IPunObservable
{
    /// <summary>
    /// Анімація вогню
    /// </summary>
    private Animator animator;
    private AudioSource audioSource;
     
    
    /// <summary>
    /// Змінна контакту
    /// </summary>
    public bool contact;

    /// <summary>
    /// Writes contact every time, so the reading side always has its one value.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream.SendNext(contact);
        }
        else if (stream.IsReading)
        {
            SetContact((bool)stream.ReceiveNext());
        }
    }
    
    private void Start()
    {
        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
    }

    private void Update()
    {
        // The animator follows the field every frame, so setting contact from a network read is
        // enough to change the visual.
        animator.SetBool("Contact", contact);
    }

    /// <summary>
    /// Коли вогонь взаємодіє з колайдером (enter)
    /// </summary>
    /// <param name="collision"></param>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Якщо колайдер = гравець - запуск циклу з контактом
        if (collision.gameObject.tag == "Player")
            StartCycle(collision.gameObject.GetComponent<PlayerController>(), true);
    }

    /// <summary>
    /// Коли вогонь взаємодіє з колайдером (exit)
    /// </summary>
    /// <param name="collision"></param>
    private void OnTriggerExit2D(Collider2D collision)
    {
        // Якщо колайдер = гравець - зупинка циклу з контактом
        if (collision.gameObject.tag == "Player")
            StartCycle(collision.gameObject.GetComponent<PlayerController>(), false);
    }

    /// <summary>
    /// Запуск циклу з контактом
    /// </summary>
    /// <param name="player"></param>
    /// <param name="action">Передача bool для встановлення стану вогню</param>
    private void StartCycle(PlayerController player, bool action)
    {
        // The player argument is not used; only the flag is set.
        SetContact(action); // Встановлення стану "вогню"
    }

    private void SetContact(bool action)
    {
        contact = action;
    }

    /// <summary>
    /// Зупинка циклу з контактом
    /// </summary>
    private void StopCycle()
    {
        SetContact(false);
    }

    private void playSound()
    {
        audioSource.PlayOneShot(audioSource.clip);
    }
}
