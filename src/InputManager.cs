/*
 * Wraps mouse and touch input behind one global on/off switch. While the switch is off, every
 * query returns false, InvalidRay, InvalidHit, an empty hit array or InvalidVector3. Desktop
 * devices read the mouse button numbered inputId, and handheld devices read the touch at index
 * inputId. GameManagerScript flips the switch for pauses and when the first player is a bot.
 */
using UnityEngine;

public class InputManager
{
    private static bool _isEnabled = true;
    /// <summary>
    /// A point below the board used to mean "no valid world position". InvalidRay starts here and
    /// points downward.
    /// </summary>
    public static readonly Vector3 InvalidVector3 = new Vector3(0, -100f, 0);
    public static readonly Ray InvalidRay = new Ray(InvalidVector3, Vector3.down);
    /// <summary>
    /// A default-constructed hit with no collider.
    /// </summary>
    public static readonly RaycastHit InvalidHit = new RaycastHit();
    private static readonly RaycastHit[] EmptyReycastHits = new RaycastHit[0];

    public static bool IsInputDown(int inputId)
    {
        if (_isEnabled)
        {
            if (SystemInfo.deviceType == DeviceType.Desktop && Input.GetMouseButtonDown(inputId))
            {
                return true;
            }

            // On handheld devices, the Began phase marks the first frame of a touch, matching
            // GetMouseButtonDown on desktop.
            if (SystemInfo.deviceType == DeviceType.Handheld && Input.touchCount > 0 && Input.GetTouch(inputId).phase == TouchPhase.Began)
            {
                return true;
            }
        }

        return false;
    }

    public static bool IsInputUp(int inputId)
    {
        if (!_isEnabled)
        {
            return false;
        }

        if (SystemInfo.deviceType == DeviceType.Desktop && Input.GetMouseButtonUp(inputId))
        {
            return true;
        }

        // Ended is the touch counterpart of GetMouseButtonUp. A touch in any other phase does not
        // count.
        if (SystemInfo.deviceType == DeviceType.Handheld && Input.touchCount > 0 && Input.GetTouch(inputId).phase == TouchPhase.Ended)
        {
            return true;
        }

        return false;
    }

    public static bool IsInputPressed(int inputId)
    {
        if (_isEnabled)
        {
            if (SystemInfo.deviceType == DeviceType.Desktop && Input.GetMouseButton(inputId))
            {
                return true;
            }

            if (SystemInfo.deviceType == DeviceType.Handheld && Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(inputId);
                // Any touch that is still live counts as held.
                if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public static RaycastHit DoRaycastFromInputToWorld(int inputId, float rayDistance)
    {
        if (_isEnabled)
        {
            Ray ray = ProvideRayFromInput(inputId);
            RaycastHit info;
            // The hit is returned whether or not the ray struck anything, so on a miss it has no
            // collider.
            Physics.Raycast(ray, out info, rayDistance);
            return info;
        }

        return InvalidHit;
    }

    public static Ray ProvideRayFromInput(int inputId)
    {
        if (_isEnabled)
        {
            if (SystemInfo.deviceType == DeviceType.Handheld && Input.touchCount > 0)
            {
                // Ray conversions go through Camera.main, so a camera tagged as the main camera
                // must exist.
                return Camera.main.ScreenPointToRay(Input.GetTouch(inputId).position);
            }
            // Outside the handheld branch, a mouse ray is produced only on the frame the button
            // goes down. At any other time InvalidRay is returned.
            if (Input.GetMouseButtonDown(inputId))
            {
                return Camera.main.ScreenPointToRay(Input.mousePosition);
            }
        }

        return InvalidRay;
    }

    public static RaycastHit[] DoRaycastAllFromInputToWorld(int inputId, float rayDistance)
    {
        // Gated on the press frame, so this yields hits at most once per click or touch.
        if (IsInputDown(inputId))
        {
            Ray ray = ProvideRayFromInput(inputId);
            return Physics.RaycastAll(ray, rayDistance);
        }

        return EmptyReycastHits;
    }

    public static Vector3 ScreenToWorldPoint(int inputId)
    {
        if (_isEnabled)
        {
            if (SystemInfo.deviceType == DeviceType.Desktop)
            {
                return Camera.main.ScreenToWorldPoint(Input.mousePosition);
            }

            if (SystemInfo.deviceType == DeviceType.Handheld && Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(inputId);
                return Camera.main.ScreenToWorldPoint(touch.position);
            }
        }

        return InvalidVector3;
    }

    public static bool IsEnabled()
    {
        return _isEnabled;
    }

    public static void Enable()
    {
        _isEnabled = true;
    }

    public static void Disable()
    {
        _isEnabled = false;
    }
}
