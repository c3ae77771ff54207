// Funciones de página que los componentes llaman por IJSRuntime o desde onclick

// Landing: pasa las imágenes de #slider como fondo de #landingPageSlider
function runLandingPageSlider() {
    let index = 0;
    const show = () => {
        const slider = document.getElementById('landingPageSlider');
        const images = document.querySelectorAll('#slider img');
        if (!slider || images.length === 0) return;
        index = index % images.length;
        slider.style.backgroundImage = `url('${images[index].getAttribute('src')}')`;
        index++;
    };
    clearInterval(window.landingPageSliderTimer);
    show();
    window.landingPageSliderTimer = setInterval(show, 4000);
}

function ScrollToElementById(id) {
    document.getElementById(id)?.scrollIntoView({ behavior: 'smooth', block: 'start' });
}

// Menú: marca el chip de la familia y el del grupo de la caja que está arriba en #menuDiv
function HandleScrollPremium() {
    const menu = document.getElementById('menuDiv');
    if (!menu) return;
    const top = menu.getBoundingClientRect().top;
    const boxes = [...menu.querySelectorAll('.group-div')];
    const atBottom = menu.scrollTop > 0 && menu.scrollTop + menu.clientHeight >= menu.scrollHeight - 1;
    const current = atBottom ? boxes[boxes.length - 1] : boxes.find(box => box.getBoundingClientRect().bottom > top + 1);
    if (!current) return;
    markChip(document.getElementById('item-' + current.id));
    markChip(document.getElementById('group-' + current.getAttribute('idgrupo')));
}

function MenuIsLoadedPremium() {
    HandleScrollPremium();
}

function markChip(chip) {
    if (!chip || chip.classList.contains('selected-chip')) return;
    const bar = chip.parentElement;
    bar.querySelectorAll('.selected-chip').forEach(other => other.classList.remove('selected-chip'));
    chip.classList.add('selected-chip');
    bar.scrollLeft = chip.offsetLeft - bar.offsetLeft - (bar.clientWidth - chip.offsetWidth) / 2;
}

// Menú: cantidad de cada artículo que ya está en el carrito (cartList, tal como lo guarda Blazored.LocalStorage)
function ShowCartItemsInMenu() {
    document.querySelectorAll('[id^="number_"]').forEach(element => element.textContent = '');
    const cart = JSON.parse(localStorage.getItem('cartList') || 'null');
    const quantities = {};
    (cart?.cartItems ?? []).forEach(item => quantities[item.article.Id] = (quantities[item.article.Id] ?? 0) + item.article.Quantity);
    Object.entries(quantities).forEach(([id, quantity]) => SetQuantity(quantity, 'number_' + id));
}

function SetQuantity(quantity, elementId) {
    const element = document.getElementById(elementId);
    if (element) element.textContent = quantity;
}

function TextToAudio(text) {
    const utterance = new SpeechSynthesisUtterance(text);
    utterance.lang = 'es-ES';
    speechSynthesis.cancel();
    speechSynthesis.speak(utterance);
}

// Artículo: selección de combinados
function UncheckAllCombos() {
    document.querySelectorAll('[id^="comboDiv-"]').forEach(element => element.style.border = '');
}

function ChangeTheCombos(elementId, checked) {
    const element = document.getElementById(elementId);
    if (element) element.style.border = checked ? '3px solid rgb(220, 53, 69)' : '';
}

function PutIconInComboSquare(elementId) {
    const element = document.getElementById(elementId);
    if (element) element.innerHTML = '<i class="bi bi-check-lg text-danger fs-3"></i>';
}

function openModal(id) {
    bootstrap.Modal.getOrCreateInstance(document.getElementById(id)).show();
}

function closeModal(id) {
    bootstrap.Modal.getOrCreateInstance(document.getElementById(id)).hide();
}

function waiterCall(ok) {
    closeModal('waiterModal');
    document.getElementById('toastResponseMessage').textContent = ok
        ? 'Su petición se ha enviado al camarero.'
        : 'No se ha podido enviar su petición. Inténtelo de nuevo.';
    bootstrap.Toast.getOrCreateInstance(document.getElementById('toastPlacement')).show();
}

// Ticket: guarda #htmlToPrint como PDF
function GeneratePDF() {
    return html2pdf().set({ filename: 'ticket.pdf', margin: 5 }).from(document.getElementById('htmlToPrint')).save();
}
