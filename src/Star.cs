/*
 * A pickup that pulses until the player touches its trigger. It then plays a rise, shrink and spin
 * animation and destroys itself, and it adds one to the GameController's star count along with a
 * UI update event.
 */
using UnityEngine;
using DG.Tweening;
using TigerForge;

public class Star : MonoBehaviour
{
    [Header("Animation Settings")]
    [SerializeField] private float floatUpDistance = 0.5f;
    [SerializeField] private float animationDuration = 0.3f;
    [SerializeField] private float scalePunch = 0.5f;
    
    [Header("Particle Effects")]
    [SerializeField] private GameObject collectParticlePrefab;
    
    /// <summary>
    /// Guards against a second trigger entry counting the same star twice before the object is
    /// destroyed.
    /// </summary>
    private bool isCollected = false;
    
    private void Start()
    {
        // Легкая пульсация
        transform.DOScale(1.1f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
    }
    
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (isCollected) return;
        
        if (other.CompareTag(TagManager.TAG_PLAYER))
        {
            Collect();
        }
    }
    
    private void Collect()
    {
        // The flag and the disabled collider together stop further trigger hits once collection
        // begins.
        isCollected = true;
        
        // Отключаем коллайдер
        gameObject.GetComponent<Collider2D>().enabled = false;
        
        // Останавливаем пульсацию
        transform.DOKill();
        
        // Быстрый punch эффект при сборе
        transform.DOPunchScale(Vector3.one * scalePunch, 0.1f, 1, 0f);
        
        // Частицы
        if (collectParticlePrefab != null)
        {
            Instantiate(collectParticlePrefab, transform.position, Quaternion.identity);
        }
        
        // Анимация: поднятие вверх + исчезновение
        Sequence collectSeq = DOTween.Sequence();
        
        // Поднятие с уменьшением и вращением
        collectSeq.AppendInterval(0.05f);
        // The target height is fixed from the current position plus floatUpDistance. The move, the
        // shrink to zero and a full 360-degree turn all run together for animationDuration.
        collectSeq.Append(transform.DOMoveY(transform.position.y + floatUpDistance, animationDuration));
        collectSeq.Join(transform.DOScale(Vector3.zero, animationDuration));
        collectSeq.Join(transform.DORotate(new Vector3(0, 0, 360), animationDuration, RotateMode.FastBeyond360));
        
        // Уничтожаем после анимации
        collectSeq.OnComplete(() => {
            // The object is destroyed only when the sequence ends, so the animation always plays
            // out first.
            Destroy(gameObject);
        });
        
        // The count and the UI event happen right away, not after the animation.
        OnStarCollected();
    }
    
    private void OnStarCollected()
    {
        GameManager.Instance.gameController.starsCollected++;
        EventManager.EmitEvent(EventManager.UPDATE_UI);

        Debug.Log("⭐ Star collected!");
    }
}
